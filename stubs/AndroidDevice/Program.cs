// Stands in for the Android phone: starts the FM server replacement on a free port (unless FM_SERVER names a server), launches the
// app from its MainActivity on the Android host and prints what the screen shows, again whenever it changes. Commands on stdin:
//   tap <text or id> | type <placeholder or id> = <text> | pick <picker> = <item> | answer <button> | camera qr <text> |
//   camera picture <file> | back | quit
// The app's data stays in ANDROID_DATA_DIR (default: android-device in the temp folder), so the next start finds the user logged in.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using Common.Droid.Controls;
using FMServer;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
	public static class Program
	{
		public static void Main()
		{
			Server server = null;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FM_SERVER")))
			{
				server = new Server(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
				server.Start(0);
				Environment.SetEnvironmentVariable("FM_SERVER", server.BaseUrl);
				Console.WriteLine("FM server replacement on " + server.BaseUrl);
			}
			var host = AndroidHost.Launch(typeof(MainActivity).Assembly);
			var screen = new Screen(host);
			var quit = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			new Thread(() => Commands(host, screen, quit)) { IsBackground = true }.Start();

			string shown = null;
			int toasts = 0;
			void Show()
			{
				string now = screen.Describe();
				if (now != shown)
					Console.WriteLine(Environment.NewLine + (shown = now));
				foreach (string toast in host.Toasts.Skip(toasts))
					Console.WriteLine("toast: " + toast);
				toasts = host.Toasts.Count;
			}
			Show();
			while (!quit.Wait(200) && host.Activity != null)
				Show();
			Show();
			screen.Dispose();
			host.Dispose();
			server?.Stop();
		}

		static void Commands(AndroidHost host, Screen screen, ManualResetEventSlim quit)
		{
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				string[] words = line.Trim().Split(' ', 2);
				string[] assignment = words.Length > 1 ? words[1].Split(" = ", 2) : new string[0];
				try
				{
					if (words.Length > 1 && words[0] is "tap" or "type" or "pick")
						screen.WaitFor(() => screen.Find(assignment[0]) != null);
					switch (words[0])
					{
						case "tap": screen.Tap(words[1]); break;
						case "type": screen.Type(assignment[0], assignment[1]); break;
						case "pick": screen.Pick(assignment[0], assignment[1]); break;
						case "answer": screen.Answer(words[1]); break;
						case "camera" when words.Length > 1 && words[1].StartsWith("qr "): host.PointCameraAtQrCode(words[1].Substring(3)); break;
						case "camera" when words.Length > 1 && words[1].StartsWith("picture "): host.PointCamera(words[1].Substring(8)); break;
						case "back": screen.Back(); break;
						case "": break;
						default: Console.WriteLine("commands: tap <text or id> | type <placeholder or id> = <text> | pick <picker> = <item> | answer <button> | camera qr <text> | camera picture <file> | back | quit"); break;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("! " + e.Message);
				}
			}
			if (line == null)
				Thread.Sleep(3000);
			quit.Set();
		}
	}
}
