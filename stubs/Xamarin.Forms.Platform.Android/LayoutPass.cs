// Stands in for the layout pass of Xamarin.Forms on Android, without measuring: the pages shown (the main page, modal pages, popups) take
// the display's size in device-independent units, and each element gives its children their bounds by the plainest rule. A Grid gives a
// child the cells it spans (absolute rows and columns keep their size, the others share the rest by their star value, auto counting as one
// star); a StackLayout gives each child the full width and an equal share of the height, a label one line of its font and its margin
// (horizontal: the full height and an equal share of the width); any other element, a page among them, gives each child its whole area less its padding. The pass runs on the main thread
// after the tree changes (an element added or removed, a page shown, a list's items changed). Before it arranges, the pass makes the
// renderers, as the platform does for what it shows: each element of the pages shown gets the renderer registered for its type once, kept
// while the element stays in the tree and disposed of when it leaves, before the new ones are made; each cell of a list or table gets its row through the cell renderer
// registered for its type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Android.Content;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
	sealed class LayoutPass
	{
		readonly Application _application;
		readonly Context _context;
		readonly Rectangle _display;
		readonly EventHandler _itemsChanged;
		HashSet<Element> _shown = new HashSet<Element>();
		bool _pending;

		public LayoutPass(Application application, Context context)
		{
			_application = application;
			_context = context;
			_itemsChanged = (sender, e) => Schedule();
			var metrics = context.Resources.DisplayMetrics;
			_display = new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			application.DescendantAdded += (sender, e) => Schedule();
			application.DescendantRemoved += (sender, e) => Schedule();
			application.PageAppearing += (sender, e) => Schedule();
			Schedule();
		}

		void Schedule()
		{
			if (_pending)
				return;
			_pending = true;
			Device.BeginInvokeOnMainThread(() =>
			{
				_pending = false;
				var pages = _application.LogicalChildren.Concat(Screen.Overlays?.Invoke() ?? new Page[0]).ToList();
				var shown = new HashSet<Element>();
				foreach (Element page in pages)
					Collect(page, shown);
				foreach (Element gone in _shown.Where(e => !shown.Contains(e)))
					Release(gone);
				foreach (Element page in pages)
					Render(page, null, shown);
				_shown = shown;
				foreach (Element page in pages)
					Arrange(page, _display);
			});
		}

		// What left the pages shown lets go (a camera, say) before what is new is made.
		static void Collect(Element element, HashSet<Element> shown)
		{
			shown.Add(element);
			foreach (Element child in Children(element))
				Collect(child, shown);
		}

		// An element new to the pages shown gets its renderer (a cell: its row in the list's native list view), unless it has one.
		void Render(Element element, AViewGroup list, HashSet<Element> shown)
		{
			shown.Add(element);
			if (!_shown.Contains(element))
			{
				Hook(element, true);
				if (element is VisualElement visual && Platform.GetRenderer(visual) == null)
					Try(() => Platform.CreateRendererWithContext(visual, _context));
				if (element is Cell cell && list != null)
					Try(() => CellRenderer.GetRow(cell, list, _context));
			}
			list = element switch
			{
				ListView listView => (Platform.GetRenderer(listView) as ListViewRenderer)?.Control,
				TableView table => (Platform.GetRenderer(table) as TableViewRenderer)?.Control,
				_ => list,
			};
			foreach (Element child in Children(element))
				Render(child, list, shown);
		}

		void Release(Element gone)
		{
			Hook(gone, false);
			if (gone is Cell cell)
				CellRenderer.Release(cell);
			if (gone is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer)
				Try(renderer.Dispose);
		}

		// The cells of lists and tables are no logical children: a change of a list's items or a table's sections calls for a pass.
		void Hook(Element element, bool on)
		{
			switch (element)
			{
				case ListView list when on:
					list.TemplatedItems.Invalidated += _itemsChanged;
					break;
				case ListView list:
					list.TemplatedItems.Invalidated -= _itemsChanged;
					break;
				case TableView table when on:
					table.ModelChanged += _itemsChanged;
					break;
				case TableView table:
					table.ModelChanged -= _itemsChanged;
					break;
			}
		}

		// A renderer that throws crashes the app on a device; here its exception goes to the main thread's uncaught exceptions (the host's
		// errors) and the pass goes on.
		static void Try(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Device.BeginInvokeOnMainThread(() => ExceptionDispatchInfo.Throw(e));
			}
		}

		// The elements an element shows: a list's header, cells and footer, a table's cells, else its logical children.
		internal static IEnumerable<Element> Children(Element element) => element switch
		{
			ListView list => list.TemplatedItems.Prepend(list.HeaderElement).Append(list.FooterElement).Where(c => c != null),
			TableView table => table.Root?.SelectMany(section => section) ?? Enumerable.Empty<Element>(),
			_ => element.LogicalChildren,
		};

		static void Arrange(Element element, Rectangle bounds)
		{
			(element as VisualElement)?.Layout(bounds);
			Thickness padding = element is Layout layout ? layout.Padding : element is Page page ? page.Padding : default;
			var area = new Rectangle(padding.Left, padding.Top, Math.Max(0, bounds.Width - padding.HorizontalThickness), Math.Max(0, bounds.Height - padding.VerticalThickness));
			List<VisualElement> children = element.LogicalChildren.OfType<VisualElement>().ToList();
			switch (element)
			{
				case Grid grid:
					double[] columns = Share(area.Width, grid.ColumnSpacing, grid.ColumnDefinitions.Select(c => c.Width).ToList(), children.Select(c => Grid.GetColumn(c) + Grid.GetColumnSpan(c)));
					double[] rows = Share(area.Height, grid.RowSpacing, grid.RowDefinitions.Select(r => r.Height).ToList(), children.Select(c => Grid.GetRow(c) + Grid.GetRowSpan(c)));
					foreach (VisualElement child in children)
					{
						(double x, double width) = Cells(columns, Grid.GetColumn(child), Grid.GetColumnSpan(child), grid.ColumnSpacing);
						(double y, double height) = Cells(rows, Grid.GetRow(child), Grid.GetRowSpan(child), grid.RowSpacing);
						Arrange(child, new Rectangle(area.X + x, area.Y + y, width, height));
					}
					break;
				case StackLayout stack:
					bool vertical = stack.Orientation == StackOrientation.Vertical;
					double[] lines = children.Select(c => vertical && c is Label label ? (label.FontSize > 0 ? label.FontSize : 14) * 1.5 + label.Margin.VerticalThickness : -1).ToArray();
					double share = Math.Max(0, (vertical ? area.Height : area.Width) - lines.Where(l => l >= 0).Sum()) / Math.Max(1, lines.Count(l => l < 0));
					double at = 0;
					for (int i = 0; i < children.Count; i++)
					{
						double size = lines[i] >= 0 ? lines[i] : share;
						Arrange(children[i], vertical
							? new Rectangle(area.X, area.Y + at, area.Width, size)
							: new Rectangle(area.X + at, area.Y, size, area.Height));
						at += size;
					}
					break;
				default:
					foreach (VisualElement child in children)
						Arrange(child, area);
					break;
			}
		}

		/// <summary>The sizes of the rows or columns: as many as defined or used, undefined ones one star each.</summary>
		static double[] Share(double total, double spacing, IList<GridLength> definitions, IEnumerable<int> used)
		{
			var lengths = Enumerable.Range(0, Math.Max(definitions.Count, used.DefaultIfEmpty(1).Max()))
				.Select(i => i < definitions.Count ? definitions[i] : GridLength.Star).ToList();
			double free = Math.Max(0, total - spacing * (lengths.Count - 1) - lengths.Where(l => l.IsAbsolute).Sum(l => l.Value));
			double stars = lengths.Where(l => !l.IsAbsolute).Sum(l => l.IsStar ? l.Value : 1);
			return lengths.Select(l => l.IsAbsolute ? l.Value : stars > 0 ? free * (l.IsStar ? l.Value : 1) / stars : 0).ToArray();
		}

		static (double start, double size) Cells(double[] sizes, int index, int span, double spacing)
		{
			double start = sizes.Take(index).Sum() + spacing * Math.Min(index, sizes.Length);
			return (start, Math.Max(0, sizes.Skip(index).Take(span).Sum() + spacing * (Math.Min(span, sizes.Length - index) - 1)));
		}
	}
}
