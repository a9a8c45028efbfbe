// Stands in for Xamarin.Forms.Platform.Android: the renderer bases and the renderers 002 derives from. No drawing: a renderer keeps its
// element, creates its native stand-in control, follows the element's property changes, takes the element's size and lays out its native
// control to it, and attaches the element's platform effects.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AListView = Android.Widget.ListView;
using AProgressBar = Android.Widget.ProgressBar;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement NewElement { get; }

		public TElement OldElement { get; }
	}

	public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
	{
		public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
		{
		}
	}

	public interface IVisualElementRenderer : IDisposable
	{
		VisualElement Element { get; }

		AView View { get; }

		void SetElement(VisualElement element);
	}

	public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
	{
	}

	/// <summary>What the renderers share: following the element's property changes and attaching its effects to the native control.</summary>
	sealed class RendererTracker<TElement> : IEffectControlProvider where TElement : VisualElement
	{
		readonly AViewGroup _container;
		readonly Func<AView> _control;
		readonly PropertyChangedEventHandler _propertyChanged;

		public RendererTracker(AViewGroup container, Func<AView> control, PropertyChangedEventHandler propertyChanged)
		{
			_container = container;
			_control = control;
			_propertyChanged = propertyChanged;
		}

		public TElement Element { get; private set; }

		public void SetElement(TElement element, IVisualElementRenderer renderer, Action<TElement, TElement> onElementChanged)
		{
			TElement oldElement = Element;
			Element = element;
			if (oldElement != null)
			{
				oldElement.PropertyChanged -= _propertyChanged;
				oldElement.EffectControlProvider = null;
			}
			if (element != null)
				element.PropertyChanged += _propertyChanged;
			onElementChanged(oldElement, element);
			if (element != null)
			{
				Platform.SetRenderer(element, renderer);
				element.EffectControlProvider = this;
			}
		}

		public void Release()
		{
			if (Element == null)
				return;
			Element.PropertyChanged -= _propertyChanged;
			Element.EffectControlProvider = null;
			Platform.SetRenderer(Element, null);
		}

		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			Effect inner = effect is RoutingEffect routing ? routing.Inner : effect;
			if (inner is PlatformEffect platformEffect)
				platformEffect.SetContainerAndControl(_container, _control());
			effect.SendAttached();
		}
	}

	public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		readonly RendererTracker<TElement> _tracker;

		protected VisualElementRenderer(Context context) : base(context)
		{
			_tracker = new RendererTracker<TElement>(this, () => ControlView, (sender, e) =>
			{
				if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
					LayoutToElement();
				OnElementPropertyChanged(sender, e);
			});
		}

		// The element's size in pixels; the native views get it once the element has one.
		void LayoutToElement()
		{
			float density = Context.Resources.DisplayMetrics.Density;
			int width = (int)(Element.Width * density), height = (int)(Element.Height * density);
			if (width <= 0 || height <= 0)
				return;
			Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
			Layout(0, 0, width, height);
		}

		[Obsolete("This constructor is obsolete as of version 2.5. Please use VisualElementRenderer(Context) instead.")]
		protected VisualElementRenderer() : this(Forms.Context)
		{
		}

		public TElement Element => _tracker.Element;

		VisualElement IVisualElementRenderer.Element => Element;

		public AView View => this;

		internal virtual AView ControlView => this;

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			_tracker.SetElement(element, this, (oldElement, newElement) => OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, newElement)));
			if (element != null)
				LayoutToElement();
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_tracker.Release();
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}

		[Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
		protected ViewRenderer()
		{
		}

		public TNativeView Control { get; private set; }

		internal override AView ControlView => Control;

		protected virtual TNativeView CreateNativeControl() => default;

		/// <summary>Forms' own renderers make their native control here; custom renderers set theirs after this base call.</summary>
		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			// Only the native control is made: none of these renderers copy the element's
			// properties (text, colours, an image source) to it or send its events (a click, an
			// edit) back, as the Xamarin.Forms renderers do.
			if (e.NewElement != null && Control == null && CreateNativeControl() is TNativeView control)
				SetNativeControl(control);
			base.OnElementChanged(e);
		}

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			AddView(control);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Control?.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
			Control?.Layout(0, 0, r - l, b - t);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Control != null)
			{
				RemoveView(Control);
				Control.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer : ViewRenderer<View, AView>
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}
	}

	public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, AProgressBar>
	{
		public ActivityIndicatorRenderer(Context context) : base(context)
		{
		}

		[Obsolete]
		public ActivityIndicatorRenderer()
		{
		}

		protected override AProgressBar CreateNativeControl() => new AProgressBar(Context) { Indeterminate = true };
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context)
		{
		}

		[Obsolete]
		public ButtonRenderer()
		{
		}

		protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		public EntryRenderer(Context context) : base(context)
		{
		}

		protected override EditText CreateNativeControl() => new EditText(Context);
	}

	public class EditorRenderer : ViewRenderer<Editor, EditText>
	{
		public EditorRenderer(Context context) : base(context)
		{
		}

		protected override EditText CreateNativeControl() => new EditText(Context);
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
	{
		public SearchBarRenderer(Context context) : base(context)
		{
		}

		protected override SearchView CreateNativeControl() => new SearchView(Context);
	}

	public class ListViewRenderer : ViewRenderer<ListView, AListView>
	{
		public ListViewRenderer(Context context) : base(context)
		{
		}

		/// <summary>
		/// The adapter lists only the templated cells, and a tap on a row reaches nothing; the
		/// Xamarin.Forms list renderer also shows the header, footer and group headers and sends
		/// taps and selection to the list.
		/// </summary>
		protected override AListView CreateNativeControl() => new AListView(Context) { Adapter = new CellAdapter(Context, () => Element.TemplatedItems) };
	}

	public class TableViewRenderer : ViewRenderer<TableView, AListView>
	{
		public TableViewRenderer(Context context) : base(context)
		{
		}

		/// <summary>
		/// Section titles get no rows in this stub: only the cells are listed, whereas the
		/// Xamarin.Forms table renderer also shows a header row for each section.
		/// </summary>
		protected override AListView CreateNativeControl() =>
			new AListView(Context) { Adapter = new CellAdapter(Context, () => Element.Root.SelectMany(section => section).ToList()) };
	}

	// The rows of a list's or table's native list view: a row a cell, made by the cell's renderer (none for a cell without one).
	sealed class CellAdapter : BaseAdapter
	{
		readonly Context _context;
		readonly Func<IReadOnlyList<Cell>> _cells;

		public CellAdapter(Context context, Func<IReadOnlyList<Cell>> cells)
		{
			_context = context;
			_cells = cells;
		}

		public override int Count => _cells().Count;

		public override Java.Lang.Object GetItem(int position) => null;

		public override long GetItemId(int position) => position;

		public override AView GetView(int position, AView convertView, AViewGroup parent) => CellRenderer.GetRow(_cells()[position], parent, _context);
	}

	public class ImageRenderer : ViewRenderer<Image, ImageView>
	{
		public ImageRenderer(Context context) : base(context)
		{
		}

		protected override ImageView CreateNativeControl() => new ImageView(Context);
	}

	/// <summary>Stands in for the fast ImageButton renderer: the renderer is itself the native image button.</summary>
	public class ImageButtonRenderer : AppCompatImageButton, IVisualElementRenderer
	{
		readonly RendererTracker<ImageButton> _tracker;

		public ImageButtonRenderer(Context context) : base(context)
		{
			_tracker = new RendererTracker<ImageButton>(null, () => this, (sender, e) => OnElementPropertyChanged(sender, e));
		}

		public ImageButton Element => _tracker.Element;

		VisualElement IVisualElementRenderer.Element => Element;

		public AView View => this;

		void IVisualElementRenderer.SetElement(VisualElement element) =>
			_tracker.SetElement((ImageButton)element, this, (oldElement, newElement) => OnElementChanged(new ElementChangedEventArgs<ImageButton>(oldElement, newElement)));

		protected virtual void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_tracker.Release();
			base.Dispose(disposing);
		}
	}

	/// <summary>Stands in for the ScrollView renderer (a NestedScrollView on Android): the renderer is itself the scrolling container.</summary>
	public class ScrollViewRenderer : FrameLayout, IVisualElementRenderer
	{
		readonly RendererTracker<VisualElement> _tracker;

		public ScrollViewRenderer(Context context) : base(context)
		{
			// Property changes go nowhere and nothing scrolls here, whereas the Xamarin.Forms
			// scroll view renderer follows the content size and orientation and carries out the
			// scroll view's scroll requests.
			_tracker = new RendererTracker<VisualElement>(this, () => this, (sender, e) => { });
		}

		public VisualElement Element => _tracker.Element;

		public AView View => this;

		public void SetElement(VisualElement element) =>
			_tracker.SetElement(element, this, (oldElement, newElement) => OnElementChanged(new VisualElementChangedEventArgs(oldElement, newElement)));

		protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_tracker.Release();
			base.Dispose(disposing);
		}
	}

	public class CellRenderer
	{
		static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(CellRenderer), typeof(Cell), null);

		readonly PropertyChangedEventHandler _propertyChanged;
		AView _row;

		public CellRenderer() => _propertyChanged = (sender, e) => OnCellPropertyChanged(sender, e);

		protected Cell Cell { get; set; }

		public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context)
		{
			if (Cell != null)
				Cell.PropertyChanged -= _propertyChanged;
			Cell = item;
			item.SetValue(RendererProperty, this);
			AView view = GetCellCore(item, convertView, parent, context);
			if (Cell != null)
				Cell.PropertyChanged += _propertyChanged;
			return view;
		}

		/// <summary>
		/// A bare view (or the view passed in) in this stub; the Xamarin.Forms base cell renderer
		/// builds a cell view of its own showing the cell's text, detail and image.
		/// </summary>
		protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) => convertView ?? new AView(context);

		protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		// A cell's row in its list's native list view: made once by the cell renderer registered for the cell's type (ExportCell) and kept
		// there until the cell leaves; a cell without one has none.
		internal static AView GetRow(Cell cell, AViewGroup list, Context context)
		{
			if (cell.GetValue(RendererProperty) is CellRenderer made)
				return made._row;
			Type handler = Registrar.GetHandlerType(cell.GetType());
			if (handler == null)
				return null;
			var renderer = (CellRenderer)Activator.CreateInstance(handler);
			renderer._row = renderer.GetCell(cell, null, list, context);
			list.AddView(renderer._row);
			return renderer._row;
		}

		internal static AView RowOf(Cell cell) => (cell.GetValue(RendererProperty) as CellRenderer)?._row;

		internal static void Release(Cell cell)
		{
			if (!(cell.GetValue(RendererProperty) is CellRenderer renderer))
				return;
			cell.PropertyChanged -= renderer._propertyChanged;
			cell.ClearValue(RendererProperty);
			(renderer._row?.Parent as AViewGroup)?.RemoveView(renderer._row);
		}
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	/// <summary>Keeps a toolbar (from FormsAppCompatActivity.ToolbarResource when set) showing the current page's title.</summary>
	public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
	{
		Toolbar _toolbar;

		public NavigationPageRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null || _toolbar != null)
				return;
			int toolbarResource = FormsAppCompatActivity.ToolbarResource;
			_toolbar = toolbarResource != 0 ? (Toolbar)global::Android.Views.LayoutInflater.From(Context).Inflate(toolbarResource, null) : new Toolbar(Context);
			AddView(_toolbar);
			UpdateTitle();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Only a change of current page updates the title here, so a page whose own Title
			// changes keeps the old one; the Xamarin.Forms renderer also follows that, pushes and
			// pops the pages' fragments, and shows the back arrow and toolbar items.
			if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
				UpdateTitle();
		}

		void UpdateTitle()
		{
			if (_toolbar != null)
				_toolbar.Title = Element?.CurrentPage?.Title;
		}
	}
}
