// Stands in for Xamarin.Forms: Label, FormattedString, Span and GestureElement.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms
{
	public class GestureElement : Element
	{
		readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

		public GestureElement()
		{
			_gestureRecognizers.CollectionChanged += (sender, args) =>
			{
				if (args.NewItems != null)
					foreach (IGestureRecognizer item in args.NewItems)
						if (item is Element element)
							element.Parent = this;
				if (args.OldItems != null)
					foreach (IGestureRecognizer item in args.OldItems)
						if (item is Element element)
							element.Parent = null;
			};
		}

		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;
	}

	[ContentProperty(nameof(Text))]
	public class Span : GestureElement
	{
		public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(Span), default(Style),
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				((Style)oldValue)?.UnApply(bindable);
				((Style)newValue)?.Apply(bindable);
			});

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), Color.Default);

		[Obsolete("Foreground is obsolete as of version 3.1.0. Please use the TextColor property instead.")]
		public static readonly BindableProperty ForegroundColorProperty = TextColorProperty;

		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(Span), Color.Default);

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Span), default(string));

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Span), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, typeof(Label)));

		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Span), FontAttributes.None);

		public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Span), TextDecorations.None);

		public static readonly BindableProperty LineHeightProperty = BindableProperty.Create(nameof(LineHeight), typeof(double), typeof(Span), -1.0d);

		public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(Span), 0.0d);

		public Style Style
		{
			get => (Style)GetValue(StyleProperty);
			set => SetValue(StyleProperty, value);
		}

		public Color BackgroundColor
		{
			get => (Color)GetValue(BackgroundColorProperty);
			set => SetValue(BackgroundColorProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		[Obsolete("Foreground is obsolete as of version 3.1.0. Please use the TextColor property instead.")]
		public Color ForegroundColor
		{
			get => TextColor;
			set => TextColor = value;
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public string FontFamily
		{
			get => (string)GetValue(FontFamilyProperty);
			set => SetValue(FontFamilyProperty, value);
		}

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public FontAttributes FontAttributes
		{
			get => (FontAttributes)GetValue(FontAttributesProperty);
			set => SetValue(FontAttributesProperty, value);
		}

		public TextDecorations TextDecorations
		{
			get => (TextDecorations)GetValue(TextDecorationsProperty);
			set => SetValue(TextDecorationsProperty, value);
		}

		public double LineHeight
		{
			get => (double)GetValue(LineHeightProperty);
			set => SetValue(LineHeightProperty, value);
		}

		public double CharacterSpacing
		{
			get => (double)GetValue(CharacterSpacingProperty);
			set => SetValue(CharacterSpacingProperty, value);
		}

		protected override void OnBindingContextChanged()
		{
			foreach (IGestureRecognizer gesture in GestureRecognizers)
				if (gesture is BindableObject bindable)
					SetInheritedBindingContext(bindable, BindingContext);
			base.OnBindingContextChanged();
		}
	}

	[ContentProperty(nameof(Spans))]
	public class FormattedString : Element
	{
		readonly SpanCollection _spans = new SpanCollection();

		public FormattedString()
		{
			_spans.CollectionChanged += OnCollectionChanged;
		}

		public IList<Span> Spans => _spans;

		public event PropertyChangedEventHandler SpansPropertyChanged;

		public static explicit operator string(FormattedString formatted) => formatted?.ToString();

		public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };

		public override string ToString() => string.Concat(Spans.Select(span => span.Text));

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (Span span in Spans)
				SetInheritedBindingContext(span, BindingContext);
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (Span span in e.OldItems)
				{
					span.Parent = null;
					span.PropertyChanged -= OnItemPropertyChanged;
				}
			if (e.NewItems != null)
				foreach (Span span in e.NewItems)
				{
					span.Parent = this;
					span.PropertyChanged += OnItemPropertyChanged;
				}
			OnPropertyChanged(nameof(Spans));
		}

		void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(nameof(Spans));
			SpansPropertyChanged?.Invoke(sender, e);
		}

		sealed class SpanCollection : ObservableCollection<Span>
		{
			protected override void InsertItem(int index, Span item) => base.InsertItem(index, item ?? throw new ArgumentNullException(nameof(item)));

			protected override void SetItem(int index, Span item) => base.SetItem(index, item ?? throw new ArgumentNullException(nameof(item)));

			protected override void ClearItems()
			{
				List<Span> removed = new List<Span>(this);
				base.ClearItems();
				base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
			}
		}
	}

	[ContentProperty(nameof(Text))]
	public class Label : View
	{
		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);

		[Obsolete("XAlignProperty is obsolete as of version 2.0.0. Please use HorizontalTextAlignmentProperty instead.")]
		public static readonly BindableProperty XAlignProperty = HorizontalTextAlignmentProperty;

		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);

		[Obsolete("YAlignProperty is obsolete as of version 2.0.0. Please use VerticalTextAlignmentProperty instead.")]
		public static readonly BindableProperty YAlignProperty = VerticalTextAlignmentProperty;

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);

		public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(Label), 0.0d);

		/// <summary>
		/// Here a Text change only invalidates measure. Xamarin.Forms' Label also sets
		/// FormattedText to null whenever a non-null Text is assigned, so in this stub Text and
		/// FormattedText can both hold values at once.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), default(string),
			propertyChanged: (bindable, oldValue, newValue) => ((Label)bindable).InvalidateMeasure());

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label), default(string));

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);

		public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create(nameof(TextDecorations), typeof(TextDecorations), typeof(Label), TextDecorations.None);

		public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), default(FormattedString),
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is FormattedString old)
				{
					old.PropertyChanging -= ((Label)bindable).OnFormattedTextChanging;
					old.PropertyChanged -= ((Label)bindable).OnFormattedTextChanged;
					old.Parent = null;
				}
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var label = (Label)bindable;
				if (newValue is FormattedString formatted)
				{
					formatted.PropertyChanging += label.OnFormattedTextChanging;
					formatted.PropertyChanged += label.OnFormattedTextChanged;
					formatted.Parent = label;
				}
				label.InvalidateMeasure();
			});

		/// <summary>
		/// In this stub only Text and FormattedText invalidate measure; in Xamarin.Forms, changes
		/// to LineBreakMode, MaxLines, Padding, LineHeight and the font properties do as well.
		/// </summary>
		public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);

		public static readonly BindableProperty LineHeightProperty = BindableProperty.Create(nameof(LineHeight), typeof(double), typeof(Label), -1.0d);

		public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);

		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

		public static readonly BindableProperty TextTypeProperty = BindableProperty.Create(nameof(TextType), typeof(TextType), typeof(Label), TextType.Text);

		public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(Label), TextTransform.Default);

		public FormattedString FormattedText
		{
			get => (FormattedString)GetValue(FormattedTextProperty);
			set => SetValue(FormattedTextProperty, value);
		}

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}

		public LineBreakMode LineBreakMode
		{
			get => (LineBreakMode)GetValue(LineBreakModeProperty);
			set => SetValue(LineBreakModeProperty, value);
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		public double CharacterSpacing
		{
			get => (double)GetValue(CharacterSpacingProperty);
			set => SetValue(CharacterSpacingProperty, value);
		}

		public TextAlignment VerticalTextAlignment
		{
			get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
			set => SetValue(VerticalTextAlignmentProperty, value);
		}

		[Obsolete("XAlign is obsolete as of version 2.0.0. Please use HorizontalTextAlignment instead.")]
		public TextAlignment XAlign
		{
			get => (TextAlignment)GetValue(XAlignProperty);
			set => SetValue(XAlignProperty, value);
		}

		[Obsolete("YAlign is obsolete as of version 2.0.0. Please use VerticalTextAlignment instead.")]
		public TextAlignment YAlign
		{
			get => (TextAlignment)GetValue(YAlignProperty);
			set => SetValue(YAlignProperty, value);
		}

		public FontAttributes FontAttributes
		{
			get => (FontAttributes)GetValue(FontAttributesProperty);
			set => SetValue(FontAttributesProperty, value);
		}

		public TextDecorations TextDecorations
		{
			get => (TextDecorations)GetValue(TextDecorationsProperty);
			set => SetValue(TextDecorationsProperty, value);
		}

		public string FontFamily
		{
			get => (string)GetValue(FontFamilyProperty);
			set => SetValue(FontFamilyProperty, value);
		}

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public double LineHeight
		{
			get => (double)GetValue(LineHeightProperty);
			set => SetValue(LineHeightProperty, value);
		}

		public int MaxLines
		{
			get => (int)GetValue(MaxLinesProperty);
			set => SetValue(MaxLinesProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public TextType TextType
		{
			get => (TextType)GetValue(TextTypeProperty);
			set => SetValue(TextTypeProperty, value);
		}

		public TextTransform TextTransform
		{
			get => (TextTransform)GetValue(TextTransformProperty);
			set => SetValue(TextTransformProperty, value);
		}

		protected override void OnBindingContextChanged()
		{
			if (FormattedText != null)
				SetInheritedBindingContext(FormattedText, BindingContext);
			base.OnBindingContextChanged();
		}

		void OnFormattedTextChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(FormattedText));

		void OnFormattedTextChanging(object sender, PropertyChangingEventArgs e) => OnPropertyChanging(nameof(FormattedText));
	}
}
