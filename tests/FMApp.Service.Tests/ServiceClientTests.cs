/*
 * Runs the FM service clients against an HttpListener on a free loopback port, which answers each
 * command with the canned response stored under the command's name. The server records the path
 * and the command element of the latest request. Each test sets the answer, calls one client as
 * the app would, and then checks the URL, the arguments sent and how the answer was read. The
 * constructor points FM_SERVER at this server, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Common.Models;
using FM.Service;
using RalsaRo.Xml;
using Xunit;

namespace FMApp.Service.Tests
{
    // Each client sends one command, the way the app builds it, to a loopback server answering per the RPC protocol.
    public class ServiceClientTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string server;
        /// <summary>
        /// Answers are keyed by command name; a test must add one for each command it triggers.
        /// </summary>
        readonly Dictionary<string, string> answers = new Dictionary<string, string>();
        /// <summary>
        /// Written by the server loop before it replies, so both are set once the awaited client
        /// call returns.
        /// </summary>
        string path;
        XElement command;

        public ServiceClientTests()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(server + "/");
            listener.Start();
            // The version test sets no URL of its own, so it relies on this variable to reach the
            // loopback server.
            Environment.SetEnvironmentVariable("FM_SERVER", server);
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws, and that ends the
                // loop.
                try { context = await listener.GetContextAsync(); } catch { return; }
                path = context.Request.Url.AbsolutePath;
                using (var reader = new StreamReader(context.Request.InputStream))
                    command = XElement.Parse(await reader.ReadToEndAsync()).Elements().Single();
                var body = Encoding.UTF8.GetBytes(answers[command.Name.LocalName]);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Environment.SetEnvironmentVariable("FM_SERVER", null);
        }

        [Fact]
        public async Task AppVersionServiceAsksTheSupportLevelAtFMServer()
        {
            // The Value "2:Current" is expected to be read back as SupportLevelEnum.Current.
            answers["GetSupportLevelForAppVersion"] = "<Response Result=\"Success\" Message=\"\" Value=\"2:Current\"/>";
            var result = new TaskCompletionSource<SupportLevelEnum>();

            // The first callback receives failures and fails the task; the second completes the
            // task with the level.
            new AppVersionService().BeginGetSupportLevelForAppVersion(AppIdentifierEnum.FM, "Android", "3.2.0",
                (e, x) => result.SetException(e), level => result.SetResult(level));

            Assert.Equal(SupportLevelEnum.Current, await result.Task);
            Assert.Equal("/AppVersionService.aspx/GetSupportLevelForAppVersion", path);
            // The enum is sent in the same number:name form, here 3:FM.
            Assert.Equal("3:FM", (string)command.Attribute("appIdentifier"));
            Assert.Equal("3.2.0", (string)command.Attribute("versionNumber"));
        }

        [Fact]
        public async Task ConfigServiceFindsTheCustomerAndTheAppFollowsItsServiceUrl()
        {
            var answer = new XElement("Response", new XAttribute("Result", "Success"), new XAttribute("Message", ""));
            var config = new Config { CustomerId = "4711", CustomerAlias = "demo", Name = "Demo", ServiceUrl = server + "/c/4711/", DaluxIDServiceBaseUrl = server + "/id", ModuleRights = new List<ModuleRight>() };
            // Puts config into the response's Value the way the serializer writes it.
            new FlexCompatibleSerializer().SerializeProperty(typeof(Config), "Value", config, answer, null);
            answers["GetConfigForCustomerAlias"] = answer.ToString();
            UserData.CustomerID = "demo";

            // ApplyConfig takes the customer ID from the config, here 4711 rather than the alias
            // demo, and derives the endpoints from the config's URLs.
            ConfigService.Instance.ApplyConfig(await ConfigService.Instance.GetConfigForCustomerAliasAsync("demo"));

            Assert.Equal("/ConfigService.aspx/GetConfigForCustomerAlias", path);
            Assert.Equal("demo", (string)command.Attribute("customerAlias"));
            Assert.Equal("4711", WS.CustomerID);
            // The mobile endpoint is ServiceUrl with Mobile/MobileService.aspx appended.
            Assert.Equal(server + "/c/4711/Mobile/MobileService.aspx", WS.EndPoint);
            Assert.Equal(server + "/id", WS.IDEndpoint);
        }

        [Fact]
        public async Task FMServiceSendsTheRequestInfoWithEachCommand()
        {
            answers["GetTimeAccountMobiles"] = "<Response Result=\"Success\" Message=\"\"><Value><Element MasterID=\"3\" Name=\"Ordinary hours\"/></Value></Response>";
            UserData.Auth = "token-1";
            UserData.CustomerID = "acme";
            WS.EndPoint = server + "/fm/service/Mobile/MobileService.aspx";

            // Commands on WS.S go to WS.EndPoint, then a slash, then the command name.
            var accounts = await WS.S.GetTimeAccountMobilesAsync();

            Assert.Equal("/fm/service/Mobile/MobileService.aspx/GetTimeAccountMobiles", path);
            // Each command carries a requestInfo element holding the token prefixed with IdAuth:
            // and the customer ID.
            Assert.Equal("IdAuth:token-1", (string)command.Element("requestInfo").Attribute("Authentication"));
            Assert.Equal("acme", (string)command.Element("requestInfo").Attribute("CustomerId"));
            Assert.Equal(3, Assert.Single(accounts).MasterID);
            Assert.Equal("Ordinary hours", accounts[0].Name);
        }

        [Fact]
        public async Task ProxyClientSendsTokenAndSiteRights()
        {
            answers["LevelGetForBuilding"] = "<Response Result=\"Success\" Message=\"\"><Value><Element ID=\"11\" ExternalID=\"L1\" Elevation=\"3.5\"/></Value></Response>";

            UserData.Auth = "token-1";
            UserData.SiteRightsID = 4;
            WS.EndPoint = server + "/c/4711/Mobile/MobileService.aspx";

            var levels = await WS.Bim.LevelGetForBuildingAsync(5, false);

            Assert.Equal("/c/4711/bim/BIMProxy.aspx/LevelGetForBuilding", path);
            // Here the token and the site rights travel as plain attributes of the command.
            Assert.Equal("token-1", (string)command.Attribute("token"));
            Assert.Equal("4", (string)command.Attribute("siteRightsID"));
            Assert.Equal("5", (string)command.Attribute("buildingID"));
            Assert.Equal(3.5, Assert.Single(levels).Elevation);
        }
    }
}
