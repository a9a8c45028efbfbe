// Stands in for the phone's user: the commands the phone takes on standard input, one a line, acted on the app's screen and the
// Android host (README, Start). Maps, floor plans and 3D views are touched here, as the screen knows none of their engines.
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Host;
using Common.Caching;
using Common.Controls;
using Common.Models;
using Common.Overlay;
using FM.Controls;
using Plugin.Connectivity;
using RalsaRo.Geometry2D;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
	public static class Commands
	{
		public const string Usage = "commands: tap <text or name> | longpress <text or name> | type <placeholder or name> = <text> | pick <picker> = <item> | answer <button> | "
			+ "drag <text or name> <x1>,<y1> <x2>,<y2> | back | pull | camera qr <text> | camera picture <file> | touch <x>,<y> | touch element <id> | "
			+ "open <url> | return <file> | "
			+ "push <key>=<value> ... | notification <title> | offline | online | sleep | wake | quit";

		public static void Run(AndroidHost host, Screen screen, string line)
		{
			string[] words = line.Trim().Split(' ', 2);
			string argument = words.Length > 1 ? words[1] : "";
			int equals = argument.IndexOf(" =", StringComparison.Ordinal);
			string key = equals < 0 ? argument : argument.Substring(0, equals);
			string value = equals < 0 ? null : argument.Substring(equals + 2).TrimStart();
			if (words[0] is "tap" or "longpress" or "type" or "pick")
				screen.WaitFor(() => screen.Find(key) != null);
			switch (words[0])
			{
				case "tap": screen.Tap(key); break;
				case "longpress": screen.LongPress(key); break;
				case "type": screen.Type(key, value ?? throw new ArgumentException("type <placeholder or name> = <text>")); break;
				case "pick": screen.Pick(key, value ?? throw new ArgumentException("pick <picker> = <item>")); break;
				case "drag":
					var drag = Regex.Match(argument, @"^(.+) (-?[\d.]+),(-?[\d.]+) (-?[\d.]+),(-?[\d.]+)$");
					if (!drag.Success)
						throw new ArgumentException("drag <text or name> <x1>,<y1> <x2>,<y2>");
					double At(int group) => double.Parse(drag.Groups[group].Value, CultureInfo.InvariantCulture);
					screen.WaitFor(() => screen.Find(drag.Groups[1].Value) != null);
					screen.Drag(drag.Groups[1].Value, new Point(At(2), At(3)), new Point(At(4), At(5)));
					break;
				case "answer": screen.Answer(argument); break;
				case "back": screen.Back(); break;
				case "pull": screen.Pull(); break;
				case "camera" when argument.StartsWith("qr "): host.PointCameraAtQrCode(argument.Substring(3)); break;
				case "camera" when argument.StartsWith("picture "): host.PointCamera(argument.Substring(8)); break;
				case "touch" when argument.StartsWith("element "):
					int element = int.Parse(argument.Substring(8));
					host.Invoke(() =>
					{
						var view = Shown<ThreeDView>(screen);
						view.SendTap(view.Width / 2, view.Height / 2, element, view.Position + view.CameraDirection);
					});
					break;
				case "touch":
					double[] position = argument.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
					host.Invoke(() => Shown<TileMapView>(screen).SendTapAt(new Double2(position[0], position[1])));
					break;
				case "open": screen.Open(argument); break;
				case "return": host.ReturnFromStartedActivity(argument); break;
				case "push":
					host.Push(Regex.Matches(argument, @"(\w+)=(.*?)(?= \w+=|$)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value));
					break;
				case "notification":
					host.OpenNotification(host.Notifications.Single(n => n.Value.Title == argument).Key);
					break;
				case "offline":
				case "online":
					host.Invoke(() => CrossConnectivity.SetConnected(words[0] == "online"));
					break;
				case "sleep": host.Sleep(); break;
				case "wake": host.Wake(); break;
				case "": break;
				default: throw new ArgumentException(Usage);
			}
		}

		// What the maps and 3D views shown show, which the screen can't tell: a map's centre, its signs and outlines (at a point inside each)
		// and a floor plan's drawing (its room labels), where a touch finds them; the elements of a 3D view's model; a photo to draw marks
		// on; the badges on the tabs.
		public static IEnumerable<string> Views(AndroidHost host, Screen screen) => host.Invoke(() => screen.Page?.Descendants().OfType<View>().Where(v => v.IsVisible).SelectMany(view => view switch
		{
			TileMapView map => map.OverlayElements.Where(o => o.Visible).SelectMany(Shown).Concat(Drawing(map)).Prepend($"  map at {Position(map.Center)} (touch <x>,<y>)"),
			ThreeDView view3D => Elements(view3D).Prepend("  3D view (touch element <id>)"),
			EditableImage image when image.Photo?.LoadedBitmap is Android.Graphics.Bitmap photo => new[] { Shown(image, photo) },
			_ => Enumerable.Empty<string>(),
		}).Concat(screen.Pages.OfType<ExtendedTabbedPage>().SelectMany(t => t.Children).Where(p => p.GetValue(ExtendedTabbedPage.BadgeProperty) != null)
			.Select(p => $"  badge {p.Title}: {p.GetValue(ExtendedTabbedPage.BadgeProperty)}")).ToList() ?? new List<string>());

		static IEnumerable<string> Shown(OverlayElementBase overlay) => overlay switch
		{
			TextSignOverlayElement signs => signs.Signs.Select(sign => $"  {sign.Text} ({Position(sign.Position)})"),
			PolygonOverlayElement outline when outline.IsOutline && outline.Points.Count > 0 =>
				new[] { $"  outline ({Position(outline.Points.Aggregate((a, b) => a + b) / outline.Points.Count)})" },
			_ => Enumerable.Empty<string>(),
		};

		// The photo an editable image shows, where it lies in the view (fitted and centred) and its marks, the last the one a delete removes.
		static string Shown(EditableImage image, Android.Graphics.Bitmap photo)
		{
			double scale = Math.Min(image.Width / photo.Width, image.Height / photo.Height);
			double left = (image.Width - photo.Width * scale) / 2, top = (image.Height - photo.Height * scale) / 2;
			var marks = image.Photo.PhotoShapes.Select(shape => shape is TextShape text ? $"Text \"{text.Text}\"" : shape.ShapeType.ToString()).DefaultIfEmpty("none");
			return FormattableString.Invariant($"  photo {photo.Width}x{photo.Height} at {left:0},{top:0} {left + photo.Width * scale:0},{top + photo.Height * scale:0}, marks: ")
				+ string.Join(", ", marks) + $" (drag {image.AutomationId} <x1>,<y1> <x2>,<y2>)";
		}

		// The drawing a floor plan shows is the SVG the app downloaded: its texts label the rooms at their drawing positions.
		static IEnumerable<string> Drawing(TileMapView map) => map is RoomDrawingTileMapView plan && plan.Selection?.DrawingInfo?.URL is string url && DataCache.Instance.Contains(url)
			? XElement.Load(DataCache.Instance.GetLocalFilePath(url)).Descendants().Where(e => e.Name.LocalName == "text")
				.Select(text => $"  {text.Value} ({text.Attribute("x")?.Value},{text.Attribute("y")?.Value})")
			: Enumerable.Empty<string>();

		// The model's elements as the engine names them, from the index the app's model download writes (an element's id, unique id and
		// name a line); the first few.
		static IEnumerable<string> Elements(ThreeDView view) => view.Scene?.ElementsDirName is string folder && File.Exists(Path.Combine(folder, "elements.txt"))
			? File.ReadLines(Path.Combine(folder, "elements.txt")).Select(line => line.Split('\t')).Where(e => e.Length > 2).Take(8).Select(e => $"  {e[2]} (element {e[0]})")
			: Enumerable.Empty<string>();

		static string Position(Double2 position) => FormattableString.Invariant($"{position.X:0.####},{position.Y:0.####}");

		static T Shown<T>(Screen screen) where T : VisualElement =>
			screen.Page.Descendants().OfType<T>().FirstOrDefault(v => v.IsVisible) ?? throw new InvalidOperationException($"The screen shows no {typeof(T).Name}.");
	}
}
