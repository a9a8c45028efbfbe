// Stands in for the Calbedex FM server's web front: an HTTP listener on 127.0.0.1 that answers the RalsaRo RPC protocol
// (RalsaRo.RPC.BaseClient) with RalsaRo's own serializer, and serves the files its answers link to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalsaRo.Xml;

namespace FMServer
{
	public class Server
	{
		HttpListener listener;

		public Store Store { get; }
		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port;

		public Server(Store store)
		{
			Store = store;
		}

		// Port 0 takes a free port.
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl + "/");
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener?.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); } catch { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				var baseUrl = "http://" + context.Request.Url.Authority;
				var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
				byte[] body;
				string type;
				if (context.Request.HttpMethod == "GET")
				{
					lock (Store)
						(body, type) = Files.Get(Store, baseUrl, path);
				}
				else
				{
					var answer = Call(context.Request, baseUrl, path);
					body = answer == null ? null : Encoding.UTF8.GetBytes(answer);
					type = "text/xml; charset=utf-8";
				}
				if (body == null)
				{
					response.StatusCode = 404;
				}
				else
				{
					response.ContentType = type;
					response.OutputStream.Write(body);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				response.StatusCode = 500;
			}
			response.Close();
		}

		// Runs one RPC command; null (an HTTP 404) for an endpoint or command no service here answers.
		string Call(HttpListenerRequest request, string baseUrl, string path)
		{
			var slash = path.LastIndexOf('/');
			var endpoint = path.Substring(0, slash).ToLowerInvariant();
			var name = path.Substring(slash + 1);
			var (xml, files) = ReadBody(request);
			var command = XElement.Parse(xml).Elements().First();
			var reader = new ArgumentReader(files);

			var root = new XElement("Response", new XAttribute("Result", "Success"), new XAttribute("Message", ""));
			try
			{
				lock (Store)
				{
					var service = Service(endpoint, baseUrl, command, reader);
					var method = service?.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
					if (method == null)
						return null;
					(service as MobileService)?.Authenticate(name);
					(service as BimProxy)?.Authenticate(command.Attribute("token")?.Value);
					var arguments = method.GetParameters().Select(p => reader.GetValue(p.ParameterType, p.Name, Serializer.GetDBNull(), command, name)).ToArray();
					object value;
					try
					{
						value = method.Invoke(service, arguments);
					}
					catch (TargetInvocationException e)
					{
						throw e.InnerException;
					}
					if (method.ReturnType != typeof(void))
						new FlexCompatibleSerializer().SerializeProperty(method.ReturnType, "Value", Plain(value, method.ReturnType), root, null);
				}
			}
			catch (Fault f)
			{
				root.SetAttributeValue("Result", f.Code);
				root.SetAttributeValue("Message", f.Message);
			}
			catch (Exception e) when (e is Serializer.ArgumentMissingException || e is Serializer.ArgumentParsingException)
			{
				root.SetAttributeValue("Result", "InvalidArguments");
				root.SetAttributeValue("Message", e.Message);
			}
			return new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + root.ToString(SaveOptions.DisableFormatting);
		}

		object Service(string endpoint, string baseUrl, XElement command, Serializer reader)
		{
			if (endpoint == "/configservice.aspx" || endpoint == "/accountservice/configservice.aspx")
				return new CustomerConfigService(Store, baseUrl);
			if (endpoint == "/appversionservice.aspx")
				return new VersionService(Store);

			var requestInfo = command.Element("requestInfo") == null ? null : (FM.Service.RequestInfo)reader.GetValue(typeof(FM.Service.RequestInfo), "requestInfo", Serializer.GetDBNull(), command, command.Name.LocalName);
			if (endpoint == "/fm/service/mobile/mobileservice.aspx")
				return new MobileService(Customer(requestInfo?.CustomerId), requestInfo, baseUrl);

			// A customer's own service URL: /c/{customer id}/Mobile/MobileService.aspx, /c/{customer id}/bim/BIMProxy.aspx
			var parts = endpoint.Split('/');
			if (parts.Length != 5 || parts[1] != "c")
				return null;
			if (parts[3] + "/" + parts[4] == "mobile/mobileservice.aspx")
				return new MobileService(Customer(parts[2]), requestInfo, baseUrl);
			if (parts[3] + "/" + parts[4] == "bim/bimproxy.aspx")
				return new BimProxy(Customer(parts[2]));
			return null;
		}

		Customer Customer(string id)
		{
			return Store.FindCustomer(id) ?? throw new Fault("UnknownCustomer", "Unknown customer: " + id);
		}

		#region Request body
		static (string, Dictionary<string, byte[]>) ReadBody(HttpListenerRequest request)
		{
			var memory = new MemoryStream();
			request.InputStream.CopyTo(memory);
			var body = memory.ToArray();
			var files = new Dictionary<string, byte[]>();
			var contentType = request.ContentType ?? "";
			if (!contentType.StartsWith("multipart/form-data"))
				return (Encoding.UTF8.GetString(body), files);

			// --boundary CRLF headers CRLF CRLF content CRLF … --boundary--
			var delimiter = Encoding.ASCII.GetBytes("--" + contentType.Split("boundary=")[1]);
			var crlfcrlf = Encoding.ASCII.GetBytes("\r\n\r\n");
			string xml = null;
			var start = body.AsSpan().IndexOf(delimiter);
			while (start >= 0)
			{
				var partStart = start + delimiter.Length;
				var next = body.AsSpan(partStart).IndexOf(delimiter);
				if (next < 0)
					break;
				var part = body.AsSpan(partStart, next);
				var headerEnd = part.IndexOf(crlfcrlf);
				var header = Encoding.UTF8.GetString(part.Slice(0, headerEnd));
				var content = part.Slice(headerEnd + 4, part.Length - headerEnd - 6).ToArray();
				var partName = header.Split("name=\"")[1].Split('"')[0];
				if (partName == "xml")
					xml = Encoding.UTF8.GetString(content);
				else
					files[partName] = content;
				start = partStart + next;
			}
			return (xml, files);
		}

		// Reads arguments as the client's serializer wrote them; byte arrays of 32 bytes or more came as attachments (":f0").
		class ArgumentReader : FlexCompatibleSerializer
		{
			readonly Dictionary<string, byte[]> files;

			public ArgumentReader(Dictionary<string, byte[]> files)
			{
				this.files = files;
			}

			public override byte[] GetBytes(XElement element, string key, byte[] defvalue = null)
			{
				var value = element.Attribute(key)?.Value;
				if (value != null && value.StartsWith(":") && files.TryGetValue(value.Substring(1), out var bytes))
					return bytes;
				return base.GetBytes(element, key, defvalue);
			}
		}
		#endregion

		// A copy holding only the members of the declared contract types, so the server's own additions (a building's estate,
		// a work order's log) stay off the wire.
		internal static object Plain(object value, Type type)
		{
			if (value == null || !type.IsClass || type == typeof(string) || type == typeof(byte[]))
				return value;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var itemType = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
					list.Add(Plain(item, itemType));
				return list;
			}
			var copy = Activator.CreateInstance(type);
			foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
				property.SetValue(copy, Plain(property.GetValue(value), property.PropertyType));
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				field.SetValue(copy, Plain(field.GetValue(value), field.FieldType));
			return copy;
		}
	}
}
