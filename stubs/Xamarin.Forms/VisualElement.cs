// Stands in for Xamarin.Forms: NavigableElement, VisualElement and View (bindable visual properties, styles, behaviors, gestures; no layout or drawing).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[Flags]
	public enum MeasureFlags
	{
		None = 0,
		IncludeMargins = 1 << 0
	}

	public class FocusEventArgs : EventArgs
	{
		public FocusEventArgs(VisualElement visualElement, bool isFocused)
		{
			VisualElement = visualElement ?? throw new ArgumentNullException(nameof(visualElement));
			IsFocused = isFocused;
		}

		public bool IsFocused { get; }

		public VisualElement VisualElement { get; }
	}

	public class NavigableElement : Element
	{
		static readonly BindablePropertyKey NavigationPropertyKey = BindableProperty.CreateReadOnly(nameof(Navigation), typeof(INavigation), typeof(NavigableElement), default(INavigation));

		public static readonly BindableProperty NavigationProperty = NavigationPropertyKey.BindableProperty;

		public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), default(Style),
			propertyChanged: (bindable, oldValue, newValue) => ((NavigableElement)bindable).OnStyleChanged((Style)oldValue, (Style)newValue));

		internal NavigableElement()
		{
			Navigation = new NavigationProxy();
		}

		public INavigation Navigation
		{
			get => (INavigation)GetValue(NavigationProperty);
			internal set => SetValue(NavigationPropertyKey, value);
		}

		public Style Style
		{
			get => (Style)GetValue(StyleProperty);
			set => SetValue(StyleProperty, value);
		}

		/// <summary>
		/// A plain auto-property here: assigning class names applies no styles, whereas
		/// Xamarin.Forms looks up and applies the matching class styles from the resources.
		/// </summary>
		[TypeConverter(typeof(ListStringTypeConverter))]
		public IList<string> StyleClass { get; set; }

		internal NavigationProxy NavigationProxy => Navigation as NavigationProxy;

		Style _implicitStyle;

		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent is NavigableElement ne)
				NavigationProxy.Inner = ne.NavigationProxy;
		}

		internal void ApplyImplicitStyle()
		{
			if (IsSet(StyleProperty))
				return;
			Style style = null;
			for (Type type = GetType(); type != null && type != typeof(NavigableElement) && style == null; type = type.BaseType)
				if (TryGetResource(type.FullName, out object value) && value is Style s && (type == GetType() || s.ApplyToDerivedTypes))
					style = s;
			if (ReferenceEquals(style, _implicitStyle))
				return;
			_implicitStyle?.UnApply(this);
			_implicitStyle = style;
			style?.Apply(this);
		}

		void OnStyleChanged(Style oldStyle, Style newStyle)
		{
			if (_implicitStyle != null)
			{
				_implicitStyle.UnApply(this);
				_implicitStyle = null;
			}
			oldStyle?.UnApply(this);
			newStyle?.Apply(this);
		}
	}

	public partial class VisualElement : NavigableElement, IResourcesProvider
	{
		public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), default(bool));

		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
			propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).ChangeVisualState(),
			coerceValue: (bindable, value) =>
			{
				var element = (VisualElement)bindable;
				if (!element._refreshingIsEnabled)
					element._isEnabledExplicit = (bool)value;
				return element._isEnabledExplicit && element.IsEnabledCore;
			});

		static readonly BindablePropertyKey XPropertyKey = BindableProperty.CreateReadOnly(nameof(X), typeof(double), typeof(VisualElement), default(double));
		public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty;

		static readonly BindablePropertyKey YPropertyKey = BindableProperty.CreateReadOnly(nameof(Y), typeof(double), typeof(VisualElement), default(double));
		public static readonly BindableProperty YProperty = YPropertyKey.BindableProperty;

		public static readonly BindableProperty AnchorXProperty = BindableProperty.Create(nameof(AnchorX), typeof(double), typeof(VisualElement), .5d);

		public static readonly BindableProperty AnchorYProperty = BindableProperty.Create(nameof(AnchorY), typeof(double), typeof(VisualElement), .5d);

		public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);

		public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);

		static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;

		static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;

		public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), default(double));

		public static readonly BindableProperty RotationXProperty = BindableProperty.Create(nameof(RotationX), typeof(double), typeof(VisualElement), default(double));

		public static readonly BindableProperty RotationYProperty = BindableProperty.Create(nameof(RotationY), typeof(double), typeof(VisualElement), default(double));

		public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);

		public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1d);

		public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);

		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);

		public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d, coerceValue: (bindable, value) => Math.Min(1, Math.Max(0, (double)value)));

		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);

		static readonly BindablePropertyKey BehaviorsPropertyKey = BindableProperty.CreateReadOnly(nameof(Behaviors), typeof(IList<Behavior>), typeof(VisualElement), default(IList<Behavior>),
			defaultValueCreator: bindable =>
			{
				var collection = new AttachedCollection<Behavior>();
				collection.AttachTo(bindable);
				return collection;
			});

		public static readonly BindableProperty BehaviorsProperty = BehaviorsPropertyKey.BindableProperty;

		public static readonly new BindableProperty StyleProperty = NavigableElement.StyleProperty;

		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d, propertyChanged: OnRequestChanged);

		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d, propertyChanged: OnRequestChanged);

		public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d, propertyChanged: OnRequestChanged);

		public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d, propertyChanged: OnRequestChanged);

		static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), default(bool),
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var element = (VisualElement)bindable;
				bool isFocused = (bool)newValue;
				if (isFocused)
					element.Focused?.Invoke(element, new FocusEventArgs(element, true));
				else
					element.Unfocused?.Invoke(element, new FocusEventArgs(element, false));
				element.ChangeVisualState();
			});

		public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

		public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);

		public static readonly BindableProperty TabIndexProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(VisualElement), 0);

		public static readonly BindableProperty IsTabStopProperty = BindableProperty.Create(nameof(IsTabStop), typeof(bool), typeof(VisualElement), true);

		bool _isEnabledExplicit = true;
		bool _refreshingIsEnabled;
		ResourceDictionary _resources;
		int _batched;

		protected internal VisualElement()
		{
		}

		public double AnchorX
		{
			get => (double)GetValue(AnchorXProperty);
			set => SetValue(AnchorXProperty, value);
		}

		public double AnchorY
		{
			get => (double)GetValue(AnchorYProperty);
			set => SetValue(AnchorYProperty, value);
		}

		public Color BackgroundColor
		{
			get => (Color)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}

		public IList<Behavior> Behaviors => (IList<Behavior>)GetValue(BehaviorsProperty);

		public Rectangle Bounds
		{
			get => new Rectangle(X, Y, Width, Height);
			private set
			{
				if (value.X == X && value.Y == Y && value.Height == Height && value.Width == Width)
					return;
				BatchBegin();
				bool sizeChanged = Width != value.Width || Height != value.Height;
				SetValue(XPropertyKey, value.X);
				SetValue(YPropertyKey, value.Y);
				SetValue(WidthPropertyKey, value.Width);
				SetValue(HeightPropertyKey, value.Height);
				BatchCommit();
				if (sizeChanged)
					SizeAllocated(value.Width, value.Height);
			}
		}

		public double Height => (double)GetValue(HeightProperty);

		public double HeightRequest
		{
			get => (double)GetValue(HeightRequestProperty);
			set => SetValue(HeightRequestProperty, value);
		}

		public bool InputTransparent
		{
			get => (bool)GetValue(InputTransparentProperty);
			set => SetValue(InputTransparentProperty, value);
		}

		public bool IsEnabled
		{
			get => (bool)GetValue(IsEnabledProperty);
			set => SetValue(IsEnabledProperty, value);
		}

		internal virtual bool IsEnabledCore => true;

		public bool IsFocused => (bool)GetValue(IsFocusedProperty);

		[TypeConverter(typeof(VisibilityConverter))]
		public bool IsVisible
		{
			get => (bool)GetValue(IsVisibleProperty);
			set => SetValue(IsVisibleProperty, value);
		}

		public double MinimumHeightRequest
		{
			get => (double)GetValue(MinimumHeightRequestProperty);
			set => SetValue(MinimumHeightRequestProperty, value);
		}

		public double MinimumWidthRequest
		{
			get => (double)GetValue(MinimumWidthRequestProperty);
			set => SetValue(MinimumWidthRequestProperty, value);
		}

		public double Opacity
		{
			get => (double)GetValue(OpacityProperty);
			set => SetValue(OpacityProperty, value);
		}

		public double Rotation
		{
			get => (double)GetValue(RotationProperty);
			set => SetValue(RotationProperty, value);
		}

		public double RotationX
		{
			get => (double)GetValue(RotationXProperty);
			set => SetValue(RotationXProperty, value);
		}

		public double RotationY
		{
			get => (double)GetValue(RotationYProperty);
			set => SetValue(RotationYProperty, value);
		}

		public double Scale
		{
			get => (double)GetValue(ScaleProperty);
			set => SetValue(ScaleProperty, value);
		}

		public double ScaleX
		{
			get => (double)GetValue(ScaleXProperty);
			set => SetValue(ScaleXProperty, value);
		}

		public double ScaleY
		{
			get => (double)GetValue(ScaleYProperty);
			set => SetValue(ScaleYProperty, value);
		}

		public int TabIndex
		{
			get => (int)GetValue(TabIndexProperty);
			set => SetValue(TabIndexProperty, value);
		}

		public bool IsTabStop
		{
			get => (bool)GetValue(IsTabStopProperty);
			set => SetValue(IsTabStopProperty, value);
		}

		public FlowDirection FlowDirection
		{
			get => (FlowDirection)GetValue(FlowDirectionProperty);
			set => SetValue(FlowDirectionProperty, value);
		}

		public double TranslationX
		{
			get => (double)GetValue(TranslationXProperty);
			set => SetValue(TranslationXProperty, value);
		}

		public double TranslationY
		{
			get => (double)GetValue(TranslationYProperty);
			set => SetValue(TranslationYProperty, value);
		}

		public double Width => (double)GetValue(WidthProperty);

		public double WidthRequest
		{
			get => (double)GetValue(WidthRequestProperty);
			set => SetValue(WidthRequestProperty, value);
		}

		public double X => (double)GetValue(XProperty);

		public double Y => (double)GetValue(YProperty);

		public bool Batched => _batched > 0;

		public ResourceDictionary Resources
		{
			get
			{
				if (_resources == null)
					_resources = new ResourceDictionary();
				return _resources;
			}
			set
			{
				if (_resources == value)
					return;
				OnPropertyChanging();
				_resources = value;
				OnResourcesChanged();
				OnPropertyChanged();
			}
		}

		bool IResourcesProvider.IsResourcesCreated => _resources != null;

		public event EventHandler ChildrenReordered;

		public event EventHandler<FocusEventArgs> Focused;

		public event EventHandler MeasureInvalidated;

		public event EventHandler SizeChanged;

		public event EventHandler<FocusEventArgs> Unfocused;

		public event EventHandler<FocusRequestArgs> FocusChangeRequested;

		public void BatchBegin() => _batched++;

		/// <summary>
		/// Only lowers the counter, never below zero; in Xamarin.Forms the commit that brings the
		/// count back to zero also raises a batch-committed notification for renderers, which this
		/// stub has no counterpart for.
		/// </summary>
		public void BatchCommit() => _batched = Math.Max(0, _batched - 1);

		public bool Focus()
		{
			if (IsFocused)
				return true;
			// With no handler attached, Result starts as true, so the call succeeds and IsFocused
			// is set here; in Xamarin.Forms Focus returns false when nothing handles the request,
			// and IsFocused is set by the platform renderer rather than by this method.
			var args = new FocusRequestArgs { Focus = true, Result = FocusChangeRequested == null };
			FocusChangeRequested?.Invoke(this, args);
			if (args.Result)
				SetValueCore(IsFocusedPropertyKey.BindableProperty, true, SetValueFlags.None, SetValuePrivateFlags.Converted);
			return args.Result;
		}

		public void Unfocus()
		{
			if (!IsFocused)
				return;
			FocusChangeRequested?.Invoke(this, new FocusRequestArgs { Focus = false });
			// IsFocused is cleared here directly whether or not a handler reacted; in
			// Xamarin.Forms Unfocus only raises the request and leaves the renderer to clear the
			// focus state.
			SetValueCore(IsFocusedPropertyKey.BindableProperty, false, SetValueFlags.None, SetValuePrivateFlags.Converted);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value, SetValueFlags.None, SetValuePrivateFlags.Default);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetValueFromRenderer(BindablePropertyKey property, object value) => SetValueCore(property.BindableProperty, value, SetValueFlags.None, SetValuePrivateFlags.None);

		public void Layout(Rectangle bounds) => Bounds = bounds;

		public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
		{
			// Unlike Xamarin.Forms, there is no measure cache and no adjustment for WidthRequest,
			// HeightRequest or the minimum requests beyond what OnSizeRequest returns.
			SizeRequest result = OnMeasure(widthConstraint, heightConstraint);
			// Margins are added to Request only; Xamarin.Forms adds them to Minimum as well.
			if ((flags & MeasureFlags.IncludeMargins) != 0 && this is View view)
			{
				Thickness margin = view.Margin;
				result.Request = new Size(result.Request.Width + margin.HorizontalThickness, result.Request.Height + margin.VerticalThickness);
			}
			return result;
		}

		/// <summary>
		/// Returns the width and height requests, with 0 for any negative (unset) one, and ignores
		/// both constraints; in Xamarin.Forms this asks the platform for the native size of the
		/// control.
		/// </summary>
		[Obsolete("OnSizeRequest is obsolete as of version 2.2.0. Please use OnMeasure instead.")]
		protected virtual SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint) =>
			new SizeRequest(new Size(WidthRequest >= 0 ? WidthRequest : 0, HeightRequest >= 0 ? HeightRequest : 0));

		protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
#pragma warning disable 0618
			return OnSizeRequest(widthConstraint, heightConstraint);
#pragma warning restore 0618
		}

		protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

		protected override void OnChildAdded(Element child)
		{
			base.OnChildAdded(child);
			if (child is View view)
				view.MeasureInvalidated += OnChildMeasureInvalidated;
		}

		protected override void OnChildRemoved(Element child)
		{
			base.OnChildRemoved(child);
			if (child is View view)
				view.MeasureInvalidated -= OnChildMeasureInvalidated;
		}

		protected void OnChildrenReordered() => ChildrenReordered?.Invoke(this, EventArgs.Empty);

		protected virtual void OnChildMeasureInvalidated(object sender, EventArgs e)
		{
		}

		protected virtual void OnSizeAllocated(double width, double height)
		{
		}

		protected void SizeAllocated(double width, double height)
		{
			OnSizeAllocated(width, height);
			SizeChanged?.Invoke(this, EventArgs.Empty);
		}

		protected internal virtual void ChangeVisualState()
		{
			if (!IsEnabled)
				VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Disabled);
			else if (IsFocused)
				VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Focused);
			else
				VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Normal);
		}

		protected override void OnBindingContextChanged()
		{
			if (IsSet(BehaviorsProperty))
				foreach (Behavior behavior in Behaviors)
					SetInheritedBindingContext(behavior, BindingContext);
			base.OnBindingContextChanged();
		}

		internal void RefreshIsEnabledProperty()
		{
			_refreshingIsEnabled = true;
			try
			{
				SetValueCore(IsEnabledProperty, _isEnabledExplicit, SetValueFlags.None, SetValuePrivateFlags.Converted);
			}
			finally
			{
				_refreshingIsEnabled = false;
			}
		}

		static void OnRequestChanged(BindableObject bindable, object oldValue, object newValue) => ((VisualElement)bindable).InvalidateMeasure();

		public class FocusRequestArgs : EventArgs
		{
			public bool Focus { get; set; }

			public bool Result { get; set; }
		}

		public class VisibilityConverter : TypeConverter
		{
			public override object ConvertFromInvariantString(string value)
			{
				value = value?.Trim();
				if (!string.IsNullOrEmpty(value))
				{
					if (value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) || value.Equals("Visible", StringComparison.OrdinalIgnoreCase))
						return true;
					if (value.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) || value.Equals("Hidden", StringComparison.OrdinalIgnoreCase) || value.Equals("Collapse", StringComparison.OrdinalIgnoreCase))
						return false;
				}
				throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(bool)}.");
			}
		}
	}

	public class View : VisualElement, IViewController, IGestureController
	{
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill,
			propertyChanged: (bindable, oldValue, newValue) => ((View)bindable).InvalidateMeasure());

		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill,
			propertyChanged: (bindable, oldValue, newValue) => ((View)bindable).InvalidateMeasure());

		public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness),
			propertyChanged: (bindable, oldValue, newValue) => ((View)bindable).InvalidateMeasure());

		readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

		protected internal View()
		{
			_gestureRecognizers.CollectionChanged += (sender, args) =>
			{
				if (args.OldItems != null)
					foreach (IGestureRecognizer item in args.OldItems)
						if (item is Element element)
							element.Parent = null;
				if (args.NewItems != null)
					foreach (IGestureRecognizer item in args.NewItems)
						if (item is Element element)
							element.Parent = this;
			};
		}

		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

		public LayoutOptions HorizontalOptions
		{
			get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
			set => SetValue(HorizontalOptionsProperty, value);
		}

		public Thickness Margin
		{
			get => (Thickness)GetValue(MarginProperty);
			set => SetValue(MarginProperty, value);
		}

		public LayoutOptions VerticalOptions
		{
			get => (LayoutOptions)GetValue(VerticalOptionsProperty);
			set => SetValue(VerticalOptionsProperty, value);
		}

		IList<IGestureRecognizer> IGestureController.CompositeGestureRecognizers => _gestureRecognizers;

		protected override void OnBindingContextChanged()
		{
			object bc = BindingContext;
			foreach (IGestureRecognizer gesture in _gestureRecognizers)
				if (gesture is BindableObject bindable)
					SetInheritedBindingContext(bindable, bc);
			base.OnBindingContextChanged();
		}
	}

	public interface IViewController
	{
	}

	public interface IGestureController
	{
		IList<IGestureRecognizer> CompositeGestureRecognizers { get; }
	}

	class AttachedCollection<T> : ObservableCollection<T> where T : BindableObject, IAttachedObject
	{
		readonly List<WeakReference> _associatedObjects = new List<WeakReference>();

		public void AttachTo(BindableObject bindable)
		{
			_associatedObjects.Add(new WeakReference(bindable));
			foreach (T item in this)
				item.AttachTo(bindable);
		}

		protected override void ClearItems()
		{
			foreach (WeakReference weakRef in _associatedObjects)
				if (weakRef.Target is BindableObject bindable)
					foreach (T item in this)
						item.DetachFrom(bindable);
			base.ClearItems();
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			foreach (WeakReference weakRef in _associatedObjects)
				if (weakRef.Target is BindableObject bindable)
					item.AttachTo(bindable);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			foreach (WeakReference weakRef in _associatedObjects)
				if (weakRef.Target is BindableObject bindable)
					item.DetachFrom(bindable);
			base.RemoveItem(index);
		}
	}

	public interface IAttachedObject
	{
		void AttachTo(BindableObject bindable);

		void DetachFrom(BindableObject bindable);
	}

	public abstract class Behavior : BindableObject, IAttachedObject
	{
		internal Behavior(Type associatedType) => AssociatedType = associatedType ?? throw new ArgumentNullException(nameof(associatedType));

		protected Type AssociatedType { get; }

		void IAttachedObject.AttachTo(BindableObject bindable)
		{
			if (bindable == null)
				throw new ArgumentNullException(nameof(bindable));
			if (!AssociatedType.IsInstanceOfType(bindable))
				throw new InvalidOperationException("bindable not of type AssociatedType");
			OnAttachedTo(bindable);
		}

		void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

		protected virtual void OnAttachedTo(BindableObject bindable)
		{
		}

		protected virtual void OnDetachingFrom(BindableObject bindable)
		{
		}
	}

	public abstract class Behavior<T> : Behavior where T : BindableObject
	{
		protected Behavior() : base(typeof(T))
		{
		}

		protected override void OnAttachedTo(BindableObject bindable)
		{
			base.OnAttachedTo(bindable);
			OnAttachedTo((T)bindable);
		}

		protected virtual void OnAttachedTo(T bindable)
		{
		}

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			OnDetachingFrom((T)bindable);
			base.OnDetachingFrom(bindable);
		}

		protected virtual void OnDetachingFrom(T bindable)
		{
		}
	}
}
