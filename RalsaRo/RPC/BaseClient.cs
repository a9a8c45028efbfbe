/*
 * Sends RPC commands as XML over HTTP POST and returns the server's XML reply. A CommandBuilder
 * holds the command element, its version and any large byte arrays. GetUploadData wraps the
 * element in a versioned root and picks the URL. The request goes out as one XML body, or as a
 * multipart body when attachments exist. There are three call styles: synchronous, callback-based
 * Begin* and Task-based. Each checks the reply's Result attribute and, on "WrongEndpoint", runs a
 * handler and retries once. The callback style counts calls in flight in activeCallsCounter and
 * raises AllCompleted when the count returns to zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using RalsaRo.Xml;

namespace RalsaRo.RPC
{
	public abstract class BaseClient
	{
		static BaseClient()
		{
			// Runs once, before the type is first used, so that every request made through the
			// default proxy authenticates as the current Windows user.
			WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
		}

		/// <summary>
		/// Raised by DecrementActiveCalls when the last callback-style call finishes. Once it has
		/// fired, the client refuses further Begin* calls.
		/// </summary>
		public EventHandler AllCompleted;
		/// <summary>
		/// Number of callback-style calls in flight. The value -1 marks that AllCompleted has
		/// already been raised.
		/// </summary>
		private int activeCallsCounter;
		/// <summary>
		/// Request timeout in milliseconds (60 000 ms = 60 s), copied into every HttpWebRequest
		/// this class creates.
		/// </summary>
		protected int TimeoutMilis = 60 * 1000;
		protected Serializer serializer = new FlexCompatibleSerializer();

		protected BaseClient(string url)
		{
			// A null url leaves URL unset, so a subclass must assign it through the protected
			// setter before sending.
			if (url != null)
				URL = url;
		}

		/// <summary>
		/// Called if server replied that our endpoint is wrong.
		/// </summary>
		protected virtual void WrongEndpointHandler()
		{
			// Without an override, a WrongEndpoint reply ends in this exception. It reaches the
			// caller on the synchronous path and goes to the error callback on the callback path.
			throw new NotImplementedException("WrongEndpointException was thrown, but no WrongEndpointExceptionHandler implemented.");
		}

		/// <summary>
		/// Handle unusual errors. If error was processed, return true.
		/// Otherwise, BaseClient will either repeat the call on WrongEndpoint response, or throw an Exception. 
		/// </summary>
		public virtual bool HandleServerError(string result, string msg)
		{
			// Returning true makes the send methods hand back the non-Success response as if it
			// had succeeded.
			return false;
		}

		#region Base requests

		protected void IncrementActiveCalls()
		{
			// A negative counter means AllCompleted has already fired for this client.
			if (activeCallsCounter < 0)
				throw new Exception("May not initiate new calls on this client after AllCompleted has been issued");

			Interlocked.Increment(ref activeCallsCounter);
		}

		protected void DecrementActiveCalls()
		{
			// Each decrement must match an earlier IncrementActiveCalls, so a zero or negative
			// count here means a completion was reported twice.
			if (activeCallsCounter <= 0)
				throw new InvalidOperationException("activeCallsCounter[" + activeCallsCounter + "] went out of sync!?");
			try
			{
				Interlocked.Decrement(ref activeCallsCounter);
				// When the count reaches zero and a handler is subscribed, the counter is set to
				// -1 before the event is raised, so any later IncrementActiveCalls throws. With no
				// subscriber, it stays at 0 and the client remains usable. Exceptions from the
				// handler are swallowed.
				if (activeCallsCounter == 0)
					if (AllCompleted != null)
					{
						this.activeCallsCounter = -1;
						AllCompleted(this, new EventArgs());
					}
			}
			catch
			{
			}
		}

		protected HttpWebRequest CreateRequest(CommandBuilder command)
		{
			// Attachments are filled while arguments are serialized, so a non-empty dictionary
			// selects the multipart form.
			var data = GetUploadData(command);
			if (command.Attachments.Count > 0)
				return CreateRequest(data.Key, data.Value, command.Attachments);
			else
				return CreateRequest(data.Key, data.Value);
		}

		protected virtual HttpWebRequest CreateRequest(string url, string postdata)
		{
			var request = CreateDefaultRequest(url);

			// The body is written and the stream closed here, so the caller only has to call
			// GetResponse.
			using (Stream requestStream = request.GetRequestStream())
			{
				WriteContentStream(requestStream, postdata);
			}

			return request;
		}

		protected virtual HttpWebRequest CreateRequest(string url, string postdata, Dictionary<string, byte[]> binaries)
		{
			// The same boundary must appear in the Content-Type header and between the parts of
			// the body, so it is created once and passed to both.
			var boundary = CreateRequestBoundary();
			var request = CreateDefaultRequest(url, boundary);
			using (Stream requestStream = request.GetRequestStream())
			{
				WriteContentStream(requestStream, postdata, binaries, boundary);
			}

			return request;
		}

		#endregion

		#region BeginCreateRequest

		protected void BeginCreateRequest(CommandBuilder command, Action<HttpWebRequest> callback, Action<Exception> error)
		{
			// GetUploadData and CreateDefaultRequest run synchronously here. Their exceptions
			// reach the caller directly, not the error callback.
			var data = GetUploadData(command);
			if (command.Attachments.Count > 0)
				BeginCreateRequest(data.Key, data.Value, command.Attachments, callback, error);
			else
				BeginCreateRequest(data.Key, data.Value, callback, error);
		}

		protected virtual void BeginCreateRequest(string url, string postdata, Action<HttpWebRequest> callback, Action<Exception> error)
		{
			var request = CreateDefaultRequest(url);
			request.BeginGetRequestStream(ar =>
			{
				try
				{
					using (Stream requestStream = request.EndGetRequestStream(ar))
					{
						WriteContentStream(requestStream, postdata);

						// callback runs on the thread that completed the request stream, before
						// the stream is disposed. Anything it throws, such as a failure starting
						// the response, goes to the same catch and then to error.
						if (callback != null)
							callback(request);
					}
				}
				catch (Exception e)
				{
					// Exceptions thrown by error itself are swallowed so nothing escapes onto the
					// I/O thread.
					try
					{
						if (error != null)
							error(e);
					}
					catch
					{

					}
				}
			}, null);
		}

		protected virtual void BeginCreateRequest(string url, string postdata, Dictionary<string, byte[]> binaries, Action<HttpWebRequest> callback, Action<Exception> error)
		{
			var boundary = CreateRequestBoundary();
			var request = CreateDefaultRequest(url, boundary);
			request.BeginGetRequestStream(ar =>
			{
				try
				{
					using (Stream requestStream = request.EndGetRequestStream(ar))
					{
						WriteContentStream(requestStream, postdata, binaries, boundary);

						if (callback != null)
							callback(request);
					}
				}
				catch (Exception e)
				{
					try
					{
						if (error != null)
							error(e);
					}
					catch
					{

					}
				}
			}, null);
		}

		#endregion

		#region CreateRequest Helpers

		private KeyValuePair<string, string> GetUploadData(CommandBuilder command)
		{
			// Wraps the command under a root element named "v" whose version attribute carries the
			// command version. Command "GetUser", version 2, with id="7" becomes <v
			// version="2"><GetUser id="7" /></v>, written without indentation.
			var document = new XDocument(
					new XElement("v")
				);

			document.Root.SetAttributeValue("version", command.version);
			document.Root.Add(command.xml);

			// The UTF-8-reporting writer makes the XML declaration name utf-8, which matches the
			// bytes WriteContentStream later produces.
			var utf8Writer = new UTF8tringWriter();
			document.Save(utf8Writer, SaveOptions.DisableFormatting);
			var postdata = utf8Writer.ToString();
			return new KeyValuePair<string, string>(GetCommandUrl(command), postdata);
		}

		private string GetCommandUrl(CommandBuilder command)
		{
			// Targets URL plus "/" plus the command's element name. A base URL of "base" and
			// command "GetUser" give "base/GetUser".
			return this.URL + "/" + command.xml.Name;
		}

		private HttpWebRequest CreateDefaultRequest(string url)
		{
			// new Uri throws if the string is null or relative, for example when URL was never
			// set.
			var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
			request.Timeout = TimeoutMilis;
			request.Method = "POST";
			// The XML text from GetUploadData is sent under this content type as raw UTF-8 bytes,
			// with no form encoding applied.
			request.ContentType = "application/x-www-form-urlencoded";
			return request;
		}

		private HttpWebRequest CreateDefaultRequest(string url, string boundary)
		{
			var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
			request.Timeout = TimeoutMilis;
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + boundary;
			return request;
		}

		private void WriteContentStream(Stream requestStream, string postdata)
		{
			var bs = System.Text.Encoding.UTF8.GetBytes(postdata);
			requestStream.Write(bs, 0, bs.Length);
		}

		private void WriteContentStream(Stream requestStream, string postData, Dictionary<string, byte[]> binaries, string boundary)
		{
			// The first part is a form field named "xml" holding the whole command XML. Each
			// attachment then gets its own part.
			var postDataTemplate = "--" + boundary + "\r\n" +
				"Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n";
			string postDataContent = string.Format(postDataTemplate, "xml", postData);
			var bs = System.Text.Encoding.UTF8.GetBytes(postDataContent);
			requestStream.Write(bs, 0, bs.Length);

			// The boundary holds only dashes and hex digits, so ASCII encodes it exactly.
			var boundarybytes = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
			var boundaryfooter = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "--");
			var lineendingbytes = System.Text.Encoding.ASCII.GetBytes("\r\n");
			string multipartBinaryTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n" +
								"Content-Type: application/octet-stream\r\n\r\n";
			foreach (var content in binaries)
			{
				requestStream.Write(boundarybytes, 0, boundarybytes.Length);
				// The dictionary key serves as both field name and filename, so an attachment
				// stored as "f0" is sent with name="f0" and filename="f0".
				string header = string.Format(multipartBinaryTemplate, content.Key, content.Key);
				byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
				requestStream.Write(headerbytes, 0, headerbytes.Length);
				requestStream.Write(content.Value, 0, content.Value.Length);

				requestStream.Write(lineendingbytes, 0, lineendingbytes.Length);
			}
			// Ends the body with the closing boundary, which is the boundary followed by "--".
			requestStream.Write(boundaryfooter, 0, boundaryfooter.Length);
		}

		private string CreateRequestBoundary()
		{
			// Twelve dashes plus the hex form of a fresh GUID's hash code, giving 1 to 8 hex
			// digits. A hash of -1 gives "------------ffffffff".
			return "------------" + Guid.NewGuid().GetHashCode().ToString("x");
		}
		#endregion

		#region SendCommandXml Helpers

		protected virtual XElement SendCommandXml(CommandBuilder command)
		{
			return SendCommandXmlInternal(command, true);
		}

		/// <summary>
		/// The flag allows one WrongEndpoint retry. The retry passes false, so a second
		/// WrongEndpoint reply ends in ServerException.
		/// </summary>
		private XElement SendCommandXmlInternal(CommandBuilder command, bool callOnWrongEndpointException)
		{
			XElement response = null;
			try
			{
				var req = CreateRequest(command);
				using (var res = req.GetResponse())
				using (var resStream = res.GetResponseStream())
				using (var reader = XmlReader.Create(resStream, new XmlReaderSettings
				{
					CheckCharacters = false,
					DtdProcessing = DtdProcessing.Parse,
					XmlResolver = null
				}))
				{
					response = XElement.Load(reader);
				}
			}
			catch (Exception e)
			{
				var we = e as WebException;
				var url = GetCommandUrl(command);
				// Timeouts and connection failures become NetworkException. Everything else
				// becomes ProtocolException, including other HTTP statuses, XML parse errors and
				// bad URIs. An HTTP 500 gives the message plus " status:ProtocolError".
				if (e is TimeoutException || (we != null && (we.Status == WebExceptionStatus.Timeout || we.Status == WebExceptionStatus.ConnectFailure)))
					throw new NetworkException(e.Message, e, url);
				else
					throw new ProtocolException(e.Message + (we != null ? " status:" + we.Status : ""), e, url);
			}

			// These reads are outside the try. A reply lacking a Result or Message attribute
			// therefore throws an unwrapped NullReferenceException.
			string result = response.Attribute("Result").Value;
			string msg = response.Attribute("Message").Value;

			if (result != "Success")
			{
				if (HandleServerError(result, msg))
				{
					// Error handled
				}
				else if (result == "WrongEndpoint" & callOnWrongEndpointException)
				{
					WrongEndpointHandler();
					// The retry rebuilds the request, so a URL changed by the handler takes
					// effect.
					return SendCommandXmlInternal(command, false);
				}
				else
				{
					string url = GetCommandUrl(command);
					// On this path the exception carries the URL but no command text.
					throw new ServerException(result, msg, null, url);
				}
			}

			return response;
		}

		#endregion

		#region Syncronous calls

		/// <summary>
		/// Not recommended. Uses simple attributes only.
		/// </summary>
		protected XElement SendCommandXmlSimple(int version, String command, params string[] args)
		{
			var cmd = new CommandBuilder(command, version);
			// args are read as name/value pairs: ("a","1","b","2") sets a="1" and b="2". With an
			// odd count the last item is ignored, and an empty array adds nothing.
			for (int i = 0; i < args.Length - 1; i += 2)
				cmd.AddArgumentSimple(args[i], args[i + 1]);

			return SendCommandXml(cmd);
		}

		/// <summary>
		/// Not recommended. Uses simple attributes only.
		/// </summary>
		protected T SendCommandSimple<T>(int version, String command, params string[] args)
			where T : new()
		{
			var net = SendCommandXmlSimple(version, command, args);
			return this.serializer.Deserialize<T>(net);
		}


		/// <summary>
		/// On error, error is called back on networkthread. otherwise, callback is called back on networkthread with deserialized content.
		/// </summary>
		protected void BeginSendCommandXml(CommandBuilder command, Action<Exception, XElement> error, Action<XElement> callback)
		{
			// Counts the call before it starts. The completion, stream-failure and
			// synchronous-failure paths below each call DecrementActiveCalls to balance it.
			IncrementActiveCalls();
			BeginSendCommandXmlInternal(command, error, callback, true);
		}

		/// <summary>
		/// Does not increment the counter itself, so the WrongEndpoint retry runs under the
		/// original call's increment.
		/// </summary>
		protected void BeginSendCommandXmlInternal(CommandBuilder command, Action<Exception, XElement> error, Action<XElement> callback, bool callOnWrongEndpointException)
		{
			try
			{
				XElement res = null;
				BeginCreateRequest(command,
					(HttpWebRequest req) =>
					{
						req.BeginGetResponse((x) =>
						{
							try
							{
								using (var webResponse = req.EndGetResponse(x))
								using (var resStream = webResponse.GetResponseStream())
								using (var reader = new StreamReader(resStream))
								{

									// Reads the whole body into a string before parsing. If
									// parsing fails, the ProtocolException thrown below is caught
									// by the outer handler and wrapped again.
									var input = reader.ReadToEnd();
									try
									{
										res = XElement.Parse(input);
									}
									catch (Exception pe)
									{
										throw new ProtocolException("Failed reading response", pe);
									}

									// This try also covers the user's callback. An exception from
									// callback, such as a deserialization failure in
									// BeginSendCommand<T>, is reported to error after callback has
									// run.
									try
									{
										string result = res.Attribute("Result").Value;
										string msg = res.Attribute("Message").Value;

										if (result != "Success")
										{
											if (HandleServerError(result, msg))
											{
												// Error handled									
											}
											else if (result == "WrongEndpoint" & callOnWrongEndpointException)
											{
												WrongEndpointHandler();
												BeginSendCommandXmlInternal(command, error, callback, false);
												// Returning here skips the DecrementActiveCalls
												// below; the retry's own completion performs it
												// instead.
												return;
											}
											else
											{
												// error receives the command XML that was sent, not
												// the server's reply.
												if (error != null)
													error(new ServerException(result, msg, null, GetCommandUrl(command)), command.xml);
											}
										}
										else
										{
											if (callback != null)
												callback(res);
										}
									}
									catch (Exception e)
									{
										try
										{
											if (error != null)
												error(e, command.xml);
										}
										catch (Exception)
										{
											// This happens if user's error-handler throws exception..
										}
									}
								}
							}
							catch (Exception e)
							{
								try
								{
									if (error != null)
										error(new ProtocolException(e.Message, e), command.xml);
								}
								catch (Exception)
								{
									// This happens if user's error-handler throws exception..
								}
							}

							// Reached after success, after a server error and after any caught
							// failure. It is skipped only when a WrongEndpoint retry has taken
							// over.
							DecrementActiveCalls();
						}, null);
					},
					e =>
					{
						try
						{
							if (error != null)
								error(new ProtocolException(e.Message, e), command.xml);
						}
						catch (Exception)
						{
							// This happens if user's error-handler throws exception..
						}

						DecrementActiveCalls();
					});
			}
			catch (Exception e)
			{
				try
				{
					if (error != null)
						error(new NetworkException(e.Message, e), command.xml);
				}
				catch (Exception)
				{
					// This happens if user's error-handler throws exception..
				}

				DecrementActiveCalls();
			}
		}

		private async Task<XElement> SendCommandXmlAsyncInternal(CommandBuilder command, bool callOnWrongEndpointException)
		{
			XElement response = null;
			try
			{
				var req = await CreateRequestAsync(command);
				var res = await req.GetResponseAsync();
				// The blocking XML load runs on a pool thread so the awaiting caller is not
				// blocked while the body is read.
				response = await Task.Run(() =>
				{
					using (var resStream = res.GetResponseStream())
					using (var reader = XmlReader.Create(resStream, new XmlReaderSettings { CheckCharacters = false, DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
						return XElement.Load(reader);
				});
			}
			catch (Exception e)
			{
				var we = e as WebException;
				// Same classification as the synchronous path, but these exceptions carry no URL.
				if (e is TimeoutException || (we != null && (we.Status == WebExceptionStatus.Timeout || we.Status == WebExceptionStatus.ConnectFailure)))
					throw new NetworkException(e.Message, e);
				else
					throw new ProtocolException(e.Message + (we != null ? " status:" + we.Status : ""), e);
			}
			var result = response.Attribute("Result").Value;
			var msg = response.Attribute("Message").Value;

			if (result != "Success")
			{
				if (HandleServerError(result, msg))
				{
					// Error handled		
				}
				else if (result == "WrongEndpoint" & callOnWrongEndpointException)
				{
					// Uses the asynchronous handler, not WrongEndpointHandler. Its default throws,
					// which faults the returned task.
					await WrongEndpointHandlerAsync();
					return await SendCommandXmlAsyncInternal(command, false);
				}
				else
					throw new ServerException(result, msg, command.xml);
			}
			return response;
		}

		protected virtual Task WrongEndpointHandlerAsync()
		{
			throw new NotImplementedException("WrongEndpointException was thrown, but no WrongEndpointExceptionHandlerAsync implemented.");
		}
		#endregion

		#region CreateRequestAsync

		protected async Task<HttpWebRequest> CreateRequestAsync(CommandBuilder command)
		{
			var data = GetUploadData(command);
			if (command.Attachments.Count > 0)
				return await CreateRequestAsync(data.Key, data.Value, command.Attachments);
			else
				return await CreateRequestAsync(data.Key, data.Value);
		}

		protected virtual async Task<HttpWebRequest> CreateRequestAsync(string url, string postdata)
		{
			var request = CreateDefaultRequest(url);

			using (Stream requestStream = await request.GetRequestStreamAsync())
			{
				WriteContentStream(requestStream, postdata);
			}

			return request;
		}

		protected virtual async Task<HttpWebRequest> CreateRequestAsync(string url, string postdata, Dictionary<string, byte[]> binaries)
		{
			var boundary = CreateRequestBoundary();
			var request = CreateDefaultRequest(url, boundary);
			using (Stream requestStream = await request.GetRequestStreamAsync())
			{
				WriteContentStream(requestStream, postdata, binaries, boundary);
			}

			return request;
		}
		#endregion

		#region SendCommandAsync
		protected async Task<XElement> SendCommandXmlAsync(CommandBuilder command)
		{
			return await SendCommandXmlAsyncInternal(command, true);
		}

		protected async Task<T> SendCommandAsync<T>(CommandBuilder command)
			where T : new()
		{
			var res = await SendCommandXmlAsync(command);
			return serializer.Deserialize<T>(res);
		}

		protected async Task SendCommandBoxedAsync(CommandBuilder command)
		{
			// The reply is discarded. Only success or a thrown exception matters to the caller.
			var res = await SendCommandXmlAsync(command);
		}

		protected async Task<T> SendCommandBoxedAsync<T>(CommandBuilder command)
		{
			var res = await SendCommandXmlAsync(command);
			// Rather than deserializing a whole T, asks the serializer for one value of type T
			// using the names "Value" and "Response" on the reply.
			return (T)serializer.GetValue(typeof(T), "Value", Serializer.GetDBNull(), res, "Response");
		}
		#endregion

		#region Synchronous Calls

		/// <summary>
		/// Not recommended!
		/// </summary>
		protected T SendCommand<T>(CommandBuilder command)
				where T : new()
		{
			var res = SendCommandXml(command);
			return serializer.Deserialize<T>(res);
		}

		#endregion

		#region Async Calls

		protected void BeginSendCommand<T>(CommandBuilder command, Action<Exception, XElement> error, Action<T> callback)
			where T : new()
		{
			BeginSendCommandXml(command, error, xml => callback(serializer.Deserialize<T>(xml)));
		}

		protected void BeginSendCommandBoxed(CommandBuilder command, Action<Exception, XElement> error, Action callback)
		{
			BeginSendCommandXml(command, error, (_) => callback());
		}
		protected void BeginSendCommandBoxed<T>(CommandBuilder command, Action<Exception, XElement> error, Action<T> callback)
		{
			BeginSendCommandXml(command, error, x => callback((T)serializer.GetValue(typeof(T), "Value", Serializer.GetDBNull(), x, "Response")));
		}
		#endregion

		#region CommandBuilder
		/// <summary>
		/// Holds the command element, its version and a per-command serializer. The add methods
		/// return the builder, so calls can be chained.
		/// </summary>
		protected class CommandBuilder
		{
            public XElement xml;
            public int version;
            /// <summary>
            /// Returns the serializer's live dictionary, so it reflects every argument added so
            /// far.
            /// </summary>
            public Dictionary<string, byte[]> Attachments { get { return serializer.files; } }
            protected RPCClientSerializer serializer = new RPCClientSerializer();

			public CommandBuilder(String name, int version = 1)
			{
				this.xml = new XElement(name);
				this.version = version;
			}

			public CommandBuilder AddArgument<T>(String name, T value)
			{
				// Byte data that the serializer writes through WriteBytes may be placed in
				// Attachments and referenced from the XML.
				serializer.SerializeProperty(typeof(T), name, value, xml, null);
				return this;
			}

			public CommandBuilder AddArgumentSimple<T>(String name, T value)
			{
				// ToString uses the current culture for culture-sensitive types, unlike the double
				// and float overloads. A null value throws.
				xml.SetAttributeValue(name, value.ToString());
				return this;
			}

			public CommandBuilder AddArgumentSimple(String name, String value)
			{
				// Null becomes an empty attribute; passing null to SetAttributeValue would remove
				// the attribute instead.
				xml.SetAttributeValue(name, value == null ? "" : value);
				return this;
			}

			public CommandBuilder AddArgumentSimple(String name, double value)
			{
				// The invariant culture keeps "." as the decimal separator, so 1.5 is sent as
				// "1.5" under any locale.
				xml.SetAttributeValue(name, value.ToString(CultureInfo.InvariantCulture));
				return this;
			}

			public CommandBuilder AddArgumentSimple(String name, float value)
			{
				xml.SetAttributeValue(name, value.ToString(CultureInfo.InvariantCulture));
				return this;
			}

			protected class RPCClientSerializer : RalsaRo.Xml.FlexCompatibleSerializer
			{
				protected override void WriteBytes(XElement node, String attributeName, byte[] bytes)
				{
					// Arrays shorter than 32 bytes stay inline. Longer ones are replaced by a
					// reference: the first becomes ":f0" with files["f0"] holding the bytes, the
					// next ":f1", and so on.
					if (bytes.Length < 32)
					{
						base.WriteBytes(node, attributeName, bytes);
					}
					else
					{
						var tag = "f" + this.files.Count;
						node.SetAttributeValue(attributeName, ":" + tag);
						files[tag] = bytes;
					}
				}

				/// <summary>
				/// Tags come from the current Count and entries are never removed, so each tag is
				/// new within one builder.
				/// </summary>
				public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			}
		}
		#endregion

		#region Exceptions
		/// <summary>
		/// Url holds the address of the failed command when the throwing path supplies it;
		/// otherwise it is null.
		/// </summary>
		public abstract class ExceptionWithUrl : Exception
		{
			public string Url;
			public ExceptionWithUrl(string msg, string url, Exception inner = null)
				: base(msg, inner)
			{
				this.Url = url;
			}
		}

		public class NetworkException : ExceptionWithUrl
		{
			public NetworkException(string msg, Exception inner = null, string url = null)
				: base(msg, url, inner)
			{ }
		}
		public class ProtocolException : ExceptionWithUrl
		{
			public ProtocolException(string msg, Exception inner = null, string url = null)
				: base(msg, url, inner)
			{ }
		}
		public class ServerException : ExceptionWithUrl
		{
			/// <summary>
			/// ResultCode is the reply's Result attribute. Command is the sent XML as text, or null
			/// when not supplied.
			/// </summary>
			public string ResultCode;
			public string Command;
			public ServerException(string result, string msg, XElement command = null, string url = null)
				: base(msg, url)
			{
				this.ResultCode = result;
				this.Command = command == null ? null : command.ToString();
			}

			/// <summary>
			/// Shows only the result code and message, without the inner exception or stack trace.
			/// </summary>
			public override string ToString() { return "ServerException: " + this.ResultCode + ", " + Message; }
		}
		#endregion

		/// <summary>
		/// The setter is protected so subclasses can change the address, for example in a
		/// WrongEndpoint handler before the retry.
		/// </summary>
		public string URL { get; protected set; }

		protected class UTF8tringWriter : StringWriter
		{
			/// <summary>
			/// StringWriter reports UTF-16 by default. Overriding Encoding makes XDocument.Save
			/// declare utf-8 instead.
			/// </summary>
			public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
		}
	}
}
