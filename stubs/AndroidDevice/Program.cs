// Stands in for the Android phone: starts the FM server replacement on port FM_SERVER_PORT, else 5080, as a server keeps its address
// (unless FM_SERVER names a server), launches the app from its MainActivity on the Android host and prints what the screen shows, again
// whenever it changes, and the activities the app starts and the notifications it shows. Commands on stdin: see Commands.
// The app's data stays in ANDROID_DATA_DIR (default: android-device in the temp folder), so the next start finds the user logged in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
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
				server.Start(int.Parse(Environment.GetEnvironmentVariable("FM_SERVER_PORT") ?? "5080"));
				Environment.SetEnvironmentVariable("FM_SERVER", server.BaseUrl);
				Console.WriteLine("FM server replacement on " + server.BaseUrl);
			}
			var host = AndroidHost.Launch(typeof(MainActivity).Assembly);
			var screen = new Screen(host);
			var quit = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			new Thread(() => Read(host, screen, quit)) { IsBackground = true }.Start();

			string shown = null;
			int toasts = 0, started = 0;
			var notified = new HashSet<int>();
			void Show()
			{
				string now = string.Join(Environment.NewLine, Commands.Views(host, screen).Prepend(screen.Describe()));
				if (now != shown)
					Console.WriteLine(Environment.NewLine + (shown = now));
				foreach (string toast in host.Toasts.Skip(toasts))
					Console.WriteLine("toast: " + toast);
				toasts = host.Toasts.Count;
				foreach (var activity in host.StartedActivities.Skip(started))
					Console.WriteLine("activity: " + Shown(activity.Intent) + (activity.Intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target ? " " + Shown(target) : "") + " (back, or return <file>)");
				started = host.StartedActivities.Count;
				foreach (var notification in host.Notifications.Where(n => notified.Add(n.Key)))
					Console.WriteLine($"notification: {notification.Value.Title}: {notification.Value.Text}");
			}
			Show();
			while (!quit.Wait(200) && host.Activity != null)
				Show();
			Show();
			if (host.Activity == null)
				Console.WriteLine("The app has finished.");
			screen.Dispose();
			host.Dispose();
			server?.Stop();
		}

		// An intent and the file it sends
		static string Shown(Intent intent) => intent + (intent.GetParcelableExtra(Intent.ExtraStream) is Android.Net.Uri stream ? " stream=" + stream : "");

		static void Read(AndroidHost host, Screen screen, ManualResetEventSlim quit)
		{
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				try
				{
					Commands.Run(host, screen, line);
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
