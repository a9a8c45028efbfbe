/*
 * Tests BaseClient with a Client subclass and an HttpListener on a free loopback port. Each test
 * sets answer, which maps a recorded request to a status and a body; Serve stores every request in
 * requests and replies with that answer. The tests cover how commands and arguments are encoded,
 * how boxed and root responses are read, and which failures become which exceptions. They also
 * cover the single retry after WrongEndpoint, timeouts, and the callback form of a call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalsaRo.RPC;
using Xunit;

namespace RalsaRo.Tests
{
    public class BaseClientTests : IDisposable
    {
        // A client as the generated ones are written, over the commands the tests send.
        class Client : BaseClient
        {
            /// <summary>
            /// The URL the client switches to when the server answers WrongEndpoint; null leaves
            /// the handling to the base class.
            /// </summary>
            public string NextUrl;
            public int WrongEndpointCalls;

            public Client(string url, int timeoutMilis = 60 * 1000) : base(url)
            {
                TimeoutMilis = timeoutMilis;
            }

            protected override void WrongEndpointHandler()
            {
                // Counted so a test can check that the switch happens only once per call.
                WrongEndpointCalls++;
                URL = NextUrl;
            }

            protected override Task WrongEndpointHandlerAsync()
            {
                // Without a NextUrl the base handler runs; the theory below expects
                // NotImplementedException in that case.
                if (NextUrl == null)
                    return base.WrongEndpointHandlerAsync();
                WrongEndpointHandler();
                return Task.CompletedTask;
            }

            /// <summary>
            /// Simple arguments become attributes of the command element, in the order they are
            /// added.
            /// </summary>
            public Task<int> DoThingAsync(string s, string nul, double d, bool b, int i)
            {
                var cmd = new CommandBuilder("DoThing");
                cmd.AddArgumentSimple("s", s);
                cmd.AddArgumentSimple("nul", nul);
                cmd.AddArgumentSimple("d", d);
                cmd.AddArgumentSimple("b", b);
                cmd.AddArgumentSimple("i", i);
                // Boxed commands read the result from the Value attribute or element of the
                // response.
                return SendCommandBoxedAsync<int>(cmd);
            }

            public Task<Inner> EchoAsync(Inner item, byte[] data)
            {
                var cmd = new CommandBuilder("Echo");
                cmd.AddArgument("item", item);
                // A byte array is sent as a file part of a multipart body and is referenced from
                // the XML as :f0.
                cmd.AddArgument("data", data);
                return SendCommandBoxedAsync<Inner>(cmd);
            }

            public Inner Get()
            {
                // Unboxed, the result is read from the Response element's own attributes.
                return SendCommand<Inner>(new CommandBuilder("Get"));
            }

            public void BeginGet(Action<Inner> callback, Action<Exception, XElement> error)
            {
                // Failures go to error along with the command; on success, callback receives the
                // item read.
                BeginSendCommandBoxed(new CommandBuilder("Get"), error, callback);
            }
        }

        class Request
        {
            public string Path, ContentType;
            public byte[] Body;
            /// <summary>
            /// Decodes the body as UTF-8 so it can be compared with the expected XML.
            /// </summary>
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        readonly HttpListener listener = new HttpListener();
        readonly List<Request> requests = new List<Request>();
        readonly string url;
        /// <summary>
        /// Set by each test before the client call; Serve calls it for every request.
        /// </summary>
        Func<Request, (int, string)> answer;

        public BaseClientTests()
        {
            url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(Serve);
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes this throw, which ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new Request { Path = context.Request.Url.AbsolutePath, ContentType = context.Request.ContentType, Body = body.ToArray() };
                // Locked because the list is filled on the server's thread while tests read it.
                lock (requests) requests.Add(request);
                var (status, text) = answer(request);
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        static (int, string) Success(string rest = "")
        {
            // rest must close the start tag: Success(" Value=\"42\">") gives <Response
            // Result="Success" Message="" Value="42"></Response>, while a rest starting with
            // "><Value" adds a child element.
            return (200, "<Response Result=\"Success\" Message=\"\"" + rest + "</Response>");
        }

        [Fact]
        public async Task PostsTheCommandAsXmlAndReadsTheBoxedValue()
        {
            answer = r => Success(" Value=\"42\">");
            // Exercises each simple type: a non-ASCII string, a null, a double, a bool and an int.
            var value = await new Client(url + "Svc.aspx").DoThingAsync("héllo", null, 1.5, true, 42);

            Assert.Equal(42, value);
            var request = Assert.Single(requests);
            // The command name is appended to the client URL as a path segment.
            Assert.Equal("/Svc.aspx/DoThing", request.Path);
            Assert.Equal("application/x-www-form-urlencoded", request.ContentType);
            // Despite the form content type, the body is the raw XML inside a root v element with
            // version 1: null becomes an empty attribute, 1.5 is written with a point, and true is
            // written True.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><v version=\"1\"><DoThing s=\"héllo\" nul=\"\" d=\"1.5\" b=\"True\" i=\"42\" /></v>", request.Text);
        }

        [Fact]
        public async Task LargeByteArraysTravelAsMultipartFilesAndClassesAsElements()
        {
            answer = r => Success("><Value Name=\"back\" Count=\"3\" />");
            var data = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            var item = await new Client(url + "S").EchoAsync(new Inner { Name = "n", Count = 2 }, data);

            Assert.Equal("back", item.Name);
            Assert.Equal(3, item.Count);
            var request = Assert.Single(requests);
            Assert.StartsWith("multipart/form-data; boundary=", request.ContentType);
            var boundary = request.ContentType.Substring("multipart/form-data; boundary=".Length);
            // Latin-1 maps each byte to one character, so the binary file bytes can be compared as
            // text.
            var text = Encoding.Latin1.GetString(request.Body);
            // The first part, named xml, carries the command document.
            Assert.StartsWith("--" + boundary + "\r\nContent-Disposition: form-data; name=\"xml\";\r\n\r\n<?xml", text);
            Assert.Contains("<Echo data=\":f0\"><item Name=\"n\" Count=\"2\" /></Echo>", text);
            // The file part holds the 40 raw bytes and is followed by the closing boundary.
            Assert.Contains("name=\"f0\"; filename=\"f0\"\r\nContent-Type: application/octet-stream\r\n\r\n" + Encoding.Latin1.GetString(data) + "\r\n--" + boundary + "--", text);
            Assert.EndsWith("--" + boundary + "--", text);
        }

        [Fact]
        public void SynchronousCommandReadsTheResponseRoot()
        {
            answer = r => Success(" Name=\"root\" Count=\"5\">");
            var item = new Client(url + "S").Get();
            Assert.Equal("root", item.Name);
            Assert.Equal(5, item.Count);
        }

        /// <summary>
        /// A non-Success result on status 200 is a ServerException, and status 500 is a
        /// ProtocolException even with a Success body. A body that is not XML is also a
        /// ProtocolException, and WrongEndpoint without a NextUrl ends in NotImplementedException.
        /// </summary>
        [Theory]
        [InlineData(200, "<Response Result=\"UnknownUser\" Message=\"No such user\" />", typeof(BaseClient.ServerException))]
        [InlineData(500, "<Response Result=\"Success\" Message=\"\" Value=\"1\" />", typeof(BaseClient.ProtocolException))]
        [InlineData(200, "not xml", typeof(BaseClient.ProtocolException))]
        [InlineData(200, "<Response Result=\"WrongEndpoint\" Message=\"\" />", typeof(NotImplementedException))]
        public async Task FailuresBecomeTheirExceptions(int status, string body, Type expected)
        {
            answer = r => (status, body);
            // ThrowsAnyAsync accepts derived types; IsType then demands the exact one.
            var e = await Assert.ThrowsAnyAsync<Exception>(() => new Client(url + "S").DoThingAsync("", "", 0, false, 0));
            Assert.IsType(expected, e);
            if (e is BaseClient.ServerException se)
            {
                // The Result attribute becomes ResultCode, and the Message attribute becomes the
                // exception's message.
                Assert.Equal("UnknownUser", se.ResultCode);
                Assert.Equal("No such user", se.Message);
            }
        }

        [Fact]
        public async Task WrongEndpointSwitchesAndRetriesOnce()
        {
            // Only paths under /new/ succeed; every other path answers WrongEndpoint.
            answer = r => r.Path.StartsWith("/new/") ? Success(" Value=\"7\">") : (200, "<Response Result=\"WrongEndpoint\" Message=\"\" />");
            var client = new Client(url + "old") { NextUrl = url + "new" };
            Assert.Equal(7, await client.DoThingAsync("", "", 0, false, 0));
            // One call made two requests: the first to old, and the retry to new.
            Assert.Equal(new[] { "/old/DoThing", "/new/DoThing" }, requests.Select(r => r.Path));

            client = new Client(url + "old") { NextUrl = url + "old" };
            // Switching to the same URL still gets WrongEndpoint, and that second answer is raised
            // as a ServerException instead of causing another retry.
            var e = await Assert.ThrowsAsync<BaseClient.ServerException>(() => client.DoThingAsync("", "", 0, false, 0));
            Assert.Equal("WrongEndpoint", e.ResultCode);
            // The handler ran once, so the call retried only once.
            Assert.Equal(1, client.WrongEndpointCalls);
        }

        [Fact]
        public async Task TimeoutIsANetworkException()
        {
            answer = r =>
            {
                // Blocks the server loop for 1.5 s, well past the client's 300 ms timeout.
                Task.Delay(1500).Wait();
                return Success(" Value=\"1\">");
            };
            await Assert.ThrowsAsync<BaseClient.NetworkException>(() => new Client(url + "S", 300).DoThingAsync("", "", 0, false, 0));
        }

        [Fact]
        public async Task BeginCallsReportServerErrorsToTheErrorCallback()
        {
            answer = r => (200, "<Response Result=\"UnknownUser\" Message=\"who?\" />");
            var done = new TaskCompletionSource<Exception>();
            new Client(url + "S").BeginGet(item => done.SetResult(null), (e, command) => done.SetResult(e));
            var error = Assert.IsType<BaseClient.ServerException>(await done.Task);
            Assert.Equal("UnknownUser", error.ResultCode);
            // The exception records the full URL of the failed command.
            Assert.Equal(url + "S/Get", error.Url);
        }
    }
}
