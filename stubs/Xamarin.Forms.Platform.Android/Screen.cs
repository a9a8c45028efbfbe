// Stands in for the device's screen and touch: nothing is drawn, so a host reads what the Forms app shows (the current page, its
// title, tabs, toolbar items, texts in tree order and the open dialogs) from the element tree, and acts as a user on it: tap,
// type, pick, answer a dialog, the back button (which closes an open dialog). A cell whose row a cell renderer made shows that
// row's texts and takes a tap on it; a view whose renderer shows radio buttons (a segmented control) shows their texts, "(x)" before
// the checked one, and a tap on a text checks its button; another rendered view takes a tap with the click of its first clickable
// native view (a photo view), and a long press with the first that takes a long click; a drag over a rendered view goes to its renderer's
// view as touches, and a text field its renderer shows of its own (a text typed on a photo) shows as an input and takes typing.
// Every call runs on the host's main thread. An element that takes a touch (also through its renderer's native view) and shows no
// text shows the name of its icon, else its AutomationId or x:Name.
// An image of a URL (a photo on the server) shows as "picture <file name>".
// MR.Gestures areas take taps and long presses at the middle of the element touched. The device's web view shows its page's address
// and opens the URLs the user gives; a script the app runs in the page is a dialog the user answers with the page's result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;
using MR.Gestures;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class Screen : IDisposable
	{
		/// <summary>An alert, action sheet or prompt the app shows.</summary>
		public sealed class Dialog
		{
			internal Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer, string cancel = null)
			{
				Title = title;
				Message = message;
				Buttons = buttons.Where(b => b != null).ToList();
				Answer = answer;
				Cancel = cancel;
			}

			public string Title { get; }
			public string Message { get; }
			public IReadOnlyList<string> Buttons { get; }
			internal Action<string> Answer { get; }

			// The answer of the back button (an alert's cancel button; an action sheet and a prompt give none).
			internal string Cancel { get; }

			public override string ToString() => $"{Title}: {Message} {string.Concat(Buttons.Select(b => $"[{b}]"))}";
		}

		readonly AndroidHost _host;
		readonly List<Dialog> _dialogs = new List<Dialog>();
		readonly Queue<string> _answers = new Queue<string>();

		/// <summary>Pages shown above the application's pages, topmost last (a popup plug-in registers its stack here).</summary>
		public static Func<IReadOnlyList<Page>> Overlays { get; set; }

		public Screen(AndroidHost host)
		{
			_host = host;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
				Show(new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept), a.Cancel)));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
				Show(new Dialog(a.Title, null, a.Buttons.Append(a.Destruction).Append(a.Cancel), a.SetResult)));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) =>
				Show(new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, text => a.SetResult(text == a.Cancel ? null : text))));
		}

		public void Dispose()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
		}

		#region What the screen shows

		/// <summary>The pages shown, from the topmost popup (else the last modal page or the main page) down through navigation and tabs.</summary>
		public IReadOnlyList<Page> Pages => _host.Invoke(() => Chain().ToList());

		/// <summary>The page on top, the last of Pages.</summary>
		public Page Page => _host.Invoke(() => Chain().LastOrDefault());

		public string Title => _host.Invoke(() => Chain().LastOrDefault()?.Title);

		public IReadOnlyList<string> Tabs => _host.Invoke(() => Chain().OfType<TabbedPage>().SelectMany(t => t.Children).Select(p => p.Title).ToList());

		public IReadOnlyList<string> ToolbarItems => _host.Invoke(() => Chain().SelectMany(p => p.ToolbarItems).Select(NameOf).ToList());

		/// <summary>The texts of the visible elements of the page on top, in tree order (an input shows its text, else its placeholder).</summary>
		public IReadOnlyList<string> Texts => _host.Invoke(() => Shown().Select(s => s.text).Where(t => !string.IsNullOrWhiteSpace(t)).ToList());

		/// <summary>The open dialogs, the last one on top.</summary>
		public IReadOnlyList<Dialog> Dialogs
		{
			get { lock (_dialogs) return _dialogs.ToList(); }
		}

		public bool Shows(string text) => _host.Invoke(() => Title == text || Texts.Contains(text) || Tabs.Contains(text) || ToolbarItems.Contains(text)
			|| Dialogs.Any(d => d.Title == text || d.Message == text));

		/// <summary>Waits until the screen shows the text (see Shows); false when the time (default 10 s) is up.</summary>
		public bool WaitFor(string text, TimeSpan? timeout = null) => WaitFor(() => Shows(text), timeout);

		public bool WaitFor(Func<bool> condition, TimeSpan? timeout = null) => _host.WaitFor(condition, timeout ?? TimeSpan.FromSeconds(10));

		/// <summary>The screen as lines: the page (type and title), tabs (current one starred), toolbar, texts ([button], &lt;input&gt;) and dialogs.</summary>
		public string Describe() => _host.Invoke(() =>
		{
			var pages = Chain().ToList();
			if (pages.Count == 0)
				return "(nothing shown)";
			var lines = new List<string> { $"== {pages[^1].GetType().Name} {pages[^1].Title}".TrimEnd() + " ==" };
			foreach (TabbedPage tabs in pages.OfType<TabbedPage>())
				lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? p.Title + "*" : p.Title)));
			if (ToolbarItems.Count > 0)
				lines.Add("toolbar: " + string.Join(" ", ToolbarItems.Select(t => $"[{t}]")));
			var shown = Shown().ToList();
			for (int i = 0; i < shown.Count; i++)
			{
				var (element, text) = shown[i];
				// An input shows its text or placeholder (an entry cell's after its label), also when both are empty.
				bool input = element is InputView || Field(element) != null || element is EntryCell && i > 0 && shown[i - 1].element == element;
				if (string.IsNullOrWhiteSpace(text) && !input)
					continue;
				lines.Add(Radios(element).FirstOrDefault(r => r.Text == text) is RadioButton radio ? $"  ({(radio.Checked ? "x" : " ")}) {text}"
					: element is Button || element is ImageButton || element is MenuItem || text == NameOf(element) && TakesTouch(element) ? $"  [{text}]"
					: input ? $"  <{text}>" : "  " + text);
			}
			lines.AddRange(Dialogs.Select(d => "dialog " + d));
			return string.Join(Environment.NewLine, lines);
		});

		IEnumerable<Page> Chain()
		{
			IReadOnlyList<Page> overlays = Overlays?.Invoke();
			Page main = Application.Current?.MainPage;
			Page page = overlays?.Count > 0 ? overlays[^1] : main?.Navigation.ModalStack.LastOrDefault() ?? main;
			for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
				yield return page;
		}

		IEnumerable<(Element element, string text)> Shown() => Chain().LastOrDefault() is Page page ? Shown(page) : Enumerable.Empty<(Element, string)>();

		static IEnumerable<(Element element, string text)> Shown(Element element)
		{
			// Only IsVisible hides an element here. An element with zero opacity, clipped, or
			// scrolled out of view still shows in Texts and can be found and tapped, though a
			// device would not show it.
			if (element is VisualElement visual && !visual.IsVisible)
				yield break;
			foreach (string text in TextsOf(element).DefaultIfEmpty())
				yield return (element, text);
			foreach (Element child in element is TableView ? Enumerable.Empty<Element>() : LayoutPass.Children(element))
				foreach (var shown in Shown(child))
					yield return shown;
			if (element is TableView tableView && tableView.Root != null)
				foreach (TableSection section in tableView.Root)
				{
					yield return (tableView, section.Title);
					foreach (var shown in section.SelectMany(Shown))
						yield return shown;
				}
		}

		static IEnumerable<string> TextsOf(Element element)
		{
			switch (element)
			{
				case Cell cell when CellRenderer.RowOf(cell) is AView row:
					foreach (TextView text in Visible(row).OfType<TextView>())
						yield return text.Text;
					break;
				case View view when Radios(view).Any():
					foreach (RadioButton radio in Radios(view))
						yield return radio.Text;
					break;
				case Label label:
					yield return label.FormattedText?.ToString() ?? label.Text;
					break;
				case Button button:
					yield return NameOf(button);
					break;
				case ImageButton button:
					yield return NameOf(button);
					break;
				case WebView web:
					yield return (web.Source as UrlWebViewSource)?.Url;
					break;
				case Image image when image.Source is UriImageSource picture:
					yield return "picture " + Path.GetFileName(picture.Uri?.LocalPath);
					break;
				case View view when Field(view) is EditText field:
					yield return field.Text;
					break;
				// A view that takes a touch and shows no text (an MR.Gestures area: none but icons, as over a photo) by its name.
				case View view when TakesTouch(view) && !view.LogicalChildren.SelectMany(Shown)
					.Any(s => !string.IsNullOrWhiteSpace(s.text) && !(view is IGestureAwareControl && s.text == NameOf(s.element))):
					yield return NameOf(view);
					break;
				case Entry entry when entry.IsPassword && !string.IsNullOrEmpty(entry.Text):
					yield return new string('•', entry.Text.Length);
					break;
				case InputView input:
					yield return string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text;
					break;
				case Picker picker:
					yield return picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title;
					break;
				case DatePicker date:
					yield return date.Date.ToString(date.Format);
					break;
				case TimePicker time:
					yield return DateTime.Today.Add(time.Time).ToString(time.Format);
					break;
				case Switch toggle:
					yield return toggle.IsToggled ? "[x]" : "[ ]";
					break;
				case CheckBox check:
					yield return check.IsChecked ? "[x]" : "[ ]";
					break;
				case TextCell cell:
					yield return cell.Text;
					yield return cell.Detail;
					break;
				case SwitchCell cell:
					yield return cell.Text + (cell.On ? " [x]" : " [ ]");
					break;
				case EntryCell cell:
					yield return cell.Label;
					yield return string.IsNullOrEmpty(cell.Text) ? cell.Placeholder : cell.Text;
					break;
			}
		}

		// The radio buttons a view's renderer shows (the segments of a segmented control).
		static IEnumerable<RadioButton> Radios(Element element) => element is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer
			? Visible(renderer.View).OfType<RadioButton>() : Enumerable.Empty<RadioButton>();

		// The text field a rendered view that is no input shows of its own (the text typed on a photo), if one shows.
		static EditText Field(Element element) => !(element is InputView) && element is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer
			? Visible(renderer.View).OfType<EditText>().FirstOrDefault() : null;

		// A native view and its descendants that show (their own and every ancestor's visibility is Visible), in tree order.
		static IEnumerable<AView> Visible(AView view) => view.Visibility != ViewStates.Visible ? Enumerable.Empty<AView>()
			: Enumerable.Range(0, (view as AViewGroup)?.ChildCount ?? 0).SelectMany(i => Visible(((AViewGroup)view).GetChildAt(i))).Prepend(view);

		/// <summary>The visible element whose AutomationId or text (an input's placeholder, a picker's title, a tab's or toolbar item's title)
		/// is the key: toolbar items and tabs first, then the page on top in tree order; null if none.</summary>
		public Element Find(string key) => _host.Invoke(() =>
			Chain().SelectMany(p => p.ToolbarItems).FirstOrDefault(t => NameOf(t) == key || t.AutomationId == key || t.StyleId == key)
			?? (Element)Chain().OfType<TabbedPage>().SelectMany(t => t.Children).FirstOrDefault(p => p.Title == key || p.AutomationId == key)
			?? Shown().Select(s => s.element).FirstOrDefault(e => e.AutomationId == key || e.StyleId == key || TextsOf(e).Contains(key)
				|| (e as InputView)?.Placeholder == key || (e as Picker)?.Title == key || (e as EntryCell)?.Placeholder == key));

		Element Get(string key) => Find(key) ?? throw new InvalidOperationException($"The screen shows no \"{key}\".");

		static string NameOf(Element element)
		{
			string name = element switch
			{
				MenuItem item => string.IsNullOrEmpty(item.Text) ? Icon(item.IconImageSource) : item.Text,
				Button button => string.IsNullOrEmpty(button.Text) ? Icon(button.ImageSource) : button.Text,
				ImageButton button => Icon(button.Source),
				Image image => Icon(image.Source),
				_ => null,
			};
			// A rendered view that takes a click without a name of its own (a form's photo) by the kind of its native control.
			return name ?? (string.IsNullOrEmpty(element.AutomationId) ? element.StyleId : element.AutomationId)
				?? (element is View view && !(view is Button || view is ImageButton) && TakesTouch(view) && Platform.GetRenderer(view) is IVisualElementRenderer renderer
					? Visible(renderer.View).Skip(1).FirstOrDefault()?.GetType().Name : null);
		}

		static string Icon(ImageSource source) => source is FileImageSource file && !file.IsEmpty ? Path.GetFileNameWithoutExtension(file.File) : null;

		static bool TakesTouch(Element element) => element is IGestureAwareControl || element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
			|| !(view is InputView) && Platform.GetRenderer(view) is IVisualElementRenderer renderer && Visible(renderer.View).Any(v => v.Clickable));

		#endregion

		#region What the user does

		/// <summary>Taps the element found by the key, or the nearest element around it on its page that takes a tap.</summary>
		public void Tap(string key) => _host.Invoke(() =>
		{
			Element element = Get(key);
			if (Radios(element).FirstOrDefault(r => r.Text == key) is RadioButton radio && ((VisualElement)element).IsEnabled)
				radio.PerformClick();
			else
				Tap(element);
		});

		public void Tap(Element element) => _host.Invoke(() =>
		{
			for (Element e = element; e != null && (e == element || !(e is Page)); e = e.Parent)
			{
				// A disabled element, or one inside a disabled parent, throws here. A touch on a
				// device would do nothing.
				if (e is VisualElement visual && !visual.IsEnabled || e is Cell c && !c.IsEnabled || e is MenuItem m && !m.IsEnabled)
					throw new InvalidOperationException($"\"{TextsOf(element).FirstOrDefault() ?? element.AutomationId}\" is disabled.");
				switch (e)
				{
					case MenuItem item:
						item.Activate();
						return;
					case Button button:
						// Clicked is raised alone. On a device the button renderer also raises
						// Pressed and Released around the click.
						button.SendClicked();
						return;
					case ImageButton button:
						button.SendClicked();
						return;
					case Switch toggle:
						toggle.IsToggled = !toggle.IsToggled;
						return;
					case CheckBox check:
						check.IsChecked = !check.IsChecked;
						return;
					case SwitchCell cell:
						cell.On = !cell.On;
						return;
					case Cell cell when CellRenderer.RowOf(cell)?.PerformClick() == true:
						return;
					case Cell cell when cell.Parent is ListView list:
						list.NotifyItemTapped(cell.BindingContext);
						return;
					case Cell cell when cell.Parent is TableView table:
						table.SendCellTapped(cell);
						return;
					case Page page when page.Parent is TabbedPage tabs:
						tabs.CurrentPage = page;
						return;
					case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
						foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
							tap.SendTapped(view);
						return;
					case VisualElement rendered when Platform.GetRenderer(rendered) is IVisualElementRenderer renderer
						&& Visible(renderer.View).FirstOrDefault(v => v.Clickable) is AView control:
						control.PerformClick();
						return;
					case IGestureAwareControl control:
						control.SendTap(Middle(element, e));
						return;
				}
			}
			throw new InvalidOperationException($"Nothing takes a tap at \"{TextsOf(element).FirstOrDefault() ?? element.AutomationId}\".");
		});

		// Pulls down what the screen shows first that refreshes when pulled: a list, a refresh view, or a layout of the app's own that
		// begins its refresh when pulled, as its renderer does on a device.
		public void Pull() => _host.Invoke(() =>
		{
			foreach (Element element in Shown().Select(s => s.element))
				switch (element)
				{
					case ListView list when list.IsPullToRefreshEnabled:
						list.BeginRefresh();
						return;
					case RefreshView refresh:
						refresh.SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
						return;
					case Layout layout when layout.GetType().GetMethod("BeginRefresh") is System.Reflection.MethodInfo begin:
						begin.Invoke(layout, null);
						return;
				}
			throw new InvalidOperationException("The screen shows nothing to pull.");
		});

		public void LongPress(string key) => _host.Invoke(() =>
		{
			Element element = Get(key);
			for (Element e = element; e != null && !(e is Page); e = e.Parent)
				if (e is IGestureAwareControl control)
				{
					control.SendLongPress(Middle(element, e));
					return;
				}
				else if (e is VisualElement rendered && Platform.GetRenderer(rendered) is IVisualElementRenderer renderer && Visible(renderer.View).Any(v => v.PerformLongClick()))
					return;
			throw new InvalidOperationException($"Nothing takes a long press at \"{key}\".");
		});

		// The middle of the element touched, in the coordinates of the gesture area around it.
		static Point Middle(Element touched, Element area)
		{
			var middle = touched is VisualElement visual ? new Point(visual.Width / 2, visual.Height / 2) : Point.Zero;
			for (Element e = touched; e != area && e is VisualElement v; e = e.Parent)
				middle = middle.Offset(v.X, v.Y);
			return middle;
		}

		/// <summary>Types the text into the input found by the key (the first input inside the element found, or beside the label
		/// found, or the text field a rendered view shows), replacing what it held.</summary>
		public void Type(string key, string text) => _host.Invoke(() =>
		{
			Element element = Get(key);
			// The text is set in one step, so the app gets one change holding the whole text.
			// There is no Focused, Unfocused or Completed as a keyboard would give.
			if (element is EntryCell cell)
				cell.Text = text;
			else if ((element as InputView ?? (element is Label ? element.Parent : element).Descendants().OfType<InputView>().FirstOrDefault()) is InputView input && input.IsEnabled && !input.IsReadOnly)
				input.Text = text;
			else if (Field(element) is EditText field)
				field.Text = text;
			else
				throw new InvalidOperationException($"\"{key}\" takes no typing.");
		});

		// Drags a finger over the rendered view found by the key from one point to another (in the element's units from its top-left
		// corner): its renderer's view gets the touch down, moves on the way and the touch up; the same point twice is a tap.
		public void Drag(string key, Point from, Point to) => _host.Invoke(() =>
		{
			AView view = Get(key) is VisualElement rendered && Platform.GetRenderer(rendered) is IVisualElementRenderer renderer ? renderer.View
				: throw new InvalidOperationException($"\"{key}\" takes no drag.");
			float density = view.Resources.DisplayMetrics.Density;
			long down = Environment.TickCount64;
			const int steps = 10;
			for (int step = 0; step <= steps + 1; step++)
			{
				Point at = step > steps ? to : new Point(from.X + (to.X - from.X) * step / steps, from.Y + (to.Y - from.Y) * step / steps);
				var action = step == 0 ? MotionEventActions.Down : step > steps ? MotionEventActions.Up : MotionEventActions.Move;
				view.DispatchTouchEvent(MotionEvent.Obtain(down, down + step * 10, action, (float)(at.X * density), (float)(at.Y * density), 0));
			}
		});

		/// <summary>Picks the item of the picker found by the key; a date picker (also one beside the label found) takes a date (yyyy-MM-dd),
		/// a time picker a time (HH:mm).</summary>
		public void Pick(string key, string item) => _host.Invoke(() =>
		{
			Element element = Get(key);
			Element field = element is DatePicker || element is TimePicker ? element
				: (element is Label ? element.Parent : element).Descendants().FirstOrDefault(e => e is DatePicker || e is TimePicker);
			if (field is DatePicker date)
			{
				date.Date = DateTime.ParseExact(item, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				return;
			}
			if (field is TimePicker time)
			{
				time.Time = DateTime.ParseExact(item, "HH:mm", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
				return;
			}
			var picker = element as Picker ?? (element is Label ? element.Parent.Descendants().OfType<Picker>().FirstOrDefault() : null)
				?? throw new InvalidOperationException($"\"{key}\" is no picker.");
			int index = picker.Items.IndexOf(item);
			picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException($"The picker \"{key}\" has no \"{item}\" ({string.Join(", ", picker.Items)}).");
		});

		/// <summary>Answers the dialog on top with one of its buttons (a prompt: the text typed, or its cancel button); without an open
		/// dialog the answer waits for the next one.</summary>
		public void Answer(string button)
		{
			Dialog dialog;
			lock (_dialogs)
			{
				if (_dialogs.Count == 0)
				{
					_answers.Enqueue(button);
					return;
				}
				dialog = _dialogs[^1];
				_dialogs.RemoveAt(_dialogs.Count - 1);
			}
			_host.Invoke(() => dialog.Answer(button));
		}

		// The back button closes the dialog on top, else goes back.
		public void Back()
		{
			if (Dialogs.LastOrDefault() is Dialog dialog)
				Answer(dialog.Cancel);
			else
				_host.BackPressed();
		}

		// Opens the URL in the web view shown, else as a link that comes to the app (a VIEW intent to its activity).
		public void Open(string url)
		{
			if (_host.Invoke(() => Shown().Select(s => s.element).OfType<WebView>().FirstOrDefault()) is WebView web)
				_host.Invoke(() =>
				{
					web.EvaluateJavaScriptRequested -= Evaluate;
					web.EvaluateJavaScriptRequested += Evaluate;
					var source = new UrlWebViewSource { Url = url };
					if (!web.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url)))
						return;
					web.Source = source;
					// Navigated always reports Success at once and no page loads, so a load that
					// fails on a device never reaches the app here.
					web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
				});
			else
				_host.NewIntent(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
		}

		Task<string> Evaluate(string script)
		{
			var result = new TaskCompletionSource<string>();
			Show(new Dialog("Web page", script, new string[0], result.SetResult));
			return result.Task;
		}

		void Show(Dialog dialog)
		{
			string answer;
			lock (_dialogs)
			{
				if (_answers.Count == 0)
				{
					_dialogs.Add(dialog);
					return;
				}
				answer = _answers.Dequeue();
			}
			dialog.Answer(answer);
		}

		#endregion
	}
}
