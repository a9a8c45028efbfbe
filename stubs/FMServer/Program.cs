// Stands in for the Calbedex FM server: starts the replacement server (Server) on 127.0.0.1.
//
//   dotnet run --project stubs/FMServer -- [--port N] [--seed FILE]
//
// Port: --port N, else the setting FM_SERVER_PORT, else 5080. Seed: --seed FILE, else seed.json beside the program. Point the
// app at it with FM_SERVER=http://127.0.0.1:N. Tests run it in-process: new Server(Store.Load(path)).Start(0), then
// BaseUrl, Store (the live data, changed by the app's updates) and Stop().
//
// Endpoints (RalsaRo RPC: POST {endpoint}/{Command}, see stubs/FMServer/COMMANDS.md):
//   /ConfigService.aspx, /accountservice/configservice.aspx   GetConfigForCustomerId/Alias; the Config's ServiceUrl is
//                                                             {this server}/c/{customer id}, so the app follows it here
//   /AppVersionService.aspx                                   GetSupportLevelForAppVersion (levels from the seed's AppVersions;
//                                                             the app's own version, 1.0.0 now, is listed Current)
//   GET /fmopgaverversions.xml                                the FM app's versions: <versions><version platform current minimum/>
//   /fm/service/Mobile/MobileService.aspx                     MobileService for RequestInfo.CustomerId (before any config)
//   /c/{customer id}/Mobile/MobileService.aspx                MobileService of that customer
//   /c/{customer id}/bim/BIMProxy.aspx                        the BIM proxy of that customer
//   GET /c/{customer id}/files/{document|photo|drawing|report|backup}/{id}/{name}   the files the answers link to
// Anything else is HTTP 404.
//
// Sign-in: the app signs in at the sign-in stand-in, which hands it the token "id:{e-mail}"; MobileService and the BIM proxy
// read the e-mail as the text after the token's last ':' (RequestInfo.Authentication "IdAuth:{token}", LoginWithIdAuth's
// auth, the BIM commands' token).
// Passwords are not checked here: the seed's users have none, the sign-in stand-in takes any.
//
// Errors (Result other than Success, Message says what): UnknownUser ("Unknown user: Wrong password": the token names no
// user of the customer), UnknownCustomer, UnknownObject ("Unknown room: 12"), InvalidArguments (an argument missing or
// unreadable), InvalidOperation (a change the object's state does not allow). Unknown customers in ConfigService answer a
// null Config, as the app expects.
using System;
using System.IO;
using System.Threading;

namespace FMServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = Environment.GetEnvironmentVariable("FM_SERVER_PORT") ?? "5080";
			var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
			for (var i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port")
					port = args[i + 1];
				else if (args[i] == "--seed")
					seed = args[i + 1];
			}

			var server = new Server(Store.Load(seed));
			server.Start(int.Parse(port));
			Console.WriteLine("FM server on " + server.BaseUrl);
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.Wait();
			server.Stop();
		}
	}
}
