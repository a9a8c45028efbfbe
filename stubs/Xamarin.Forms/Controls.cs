// Stands in for Xamarin.Forms: the controls (Button, ImageButton, Image, InputView, Entry, Editor, SearchBar, Switch, CheckBox, Slider, Stepper,
// DatePicker, TimePicker, Picker, ActivityIndicator, ProgressBar, BoxView, WebView), Keyboard and their event arguments. Hosts act on them
// through the Send... methods (SendClicked, SendCompleted, OnSearchButtonPressed, SendNavigating/SendNavigated) or by setting their values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string oldTextValue, string newTextValue)
		{
			OldTextValue = oldTextValue;
			NewTextValue = newTextValue;
		}

		public string NewTextValue { get; }

		public string OldTextValue { get; }
	}

	public class ToggledEventArgs : EventArgs
	{
		public ToggledEventArgs(bool value) => Value = value;

		public bool Value { get; }
	}

	public class CheckedChangedEventArgs : EventArgs
	{
		public CheckedChangedEventArgs(bool value) => Value = value;

		public bool Value { get; }
	}

	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(double oldValue, double newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public double NewValue { get; }

		public double OldValue { get; }
	}

	public class DateChangedEventArgs : EventArgs
	{
		public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
		{
			OldDate = oldDate;
			NewDate = newDate;
		}

		public DateTime NewDate { get; }

		public DateTime OldDate { get; }
	}

	[Flags]
	public enum KeyboardFlags
	{
		None = 0,
		CapitalizeSentence = 1,
		Spellcheck = 1 << 1,
		Suggestions = 1 << 2,
		CapitalizeWord = 1 << 3,
		CapitalizeCharacter = 1 << 4,
		CapitalizeNone = 1 << 5,
		All = ~0
	}

	[TypeConverter(typeof(KeyboardTypeConverter))]
	public class Keyboard
	{
		internal Keyboard()
		{
		}

		internal Keyboard(string name, KeyboardFlags flags = KeyboardFlags.None)
		{
			Name = name;
			Flags = flags;
		}

		internal string Name { get; }

		internal KeyboardFlags Flags { get; }

		public static Keyboard Plain { get; } = new Keyboard("Plain");

		public static Keyboard Chat { get; } = new Keyboard("Chat");

		public static Keyboard Default { get; } = new Keyboard("Default");

		public static Keyboard Email { get; } = new Keyboard("Email");

		public static Keyboard Numeric { get; } = new Keyboard("Numeric");

		public static Keyboard Telephone { get; } = new Keyboard("Telephone");

		public static Keyboard Text { get; } = new Keyboard("Text");

		public static Keyboard Url { get; } = new Keyboard("Url");

		public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom", flags);

		public override string ToString() => Name;
	}

	public partial class Button : View
	{
		public sealed class ButtonContentLayout
		{
			public enum ImagePosition
			{
				Left,
				Top,
				Right,
				Bottom
			}

			public ButtonContentLayout(ImagePosition position, double spacing)
			{
				Position = position;
				Spacing = spacing;
			}

			public ImagePosition Position { get; }

			public double Spacing { get; }

			public override string ToString() => $"Image Position = {Position}, Spacing = {Spacing}";
		}

		public sealed class ButtonContentTypeConverter : TypeConverter
		{
			public override object ConvertFromInvariantString(string value)
			{
				if (value == null)
					throw CannotConvert(value, typeof(ButtonContentLayout));
				// This stub splits on every comma, expects the position first and ignores any part
				// after the second, and a spacing that is not a number throws FormatException from
				// double.Parse. Xamarin.Forms rejects input with more than two parts and also
				// accepts the spacing before the position.
				string[] parts = value.Split(',');
				if (!Enum.TryParse(parts[0].Trim(), true, out ButtonContentLayout.ImagePosition position))
					throw CannotConvert(value, typeof(ButtonContentLayout));
				double spacing = parts.Length > 1 ? double.Parse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture) : 10;
				return new ButtonContentLayout(position, spacing);
			}
		}

		public const string PressedVisualState = "Pressed";

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null,
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is ICommand command)
					command.CanExecuteChanged -= ((Button)bindable).OnCommandCanExecuteChanged;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var button = (Button)bindable;
				if (newValue is ICommand command)
					command.CanExecuteChanged += button.OnCommandCanExecuteChanged;
				button.RefreshIsEnabledProperty();
			});

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Button)bindable).RefreshIsEnabledProperty());

		public static readonly BindableProperty ContentLayoutProperty = BindableProperty.Create(nameof(ContentLayout), typeof(ButtonContentLayout), typeof(Button),
			new ButtonContentLayout(ButtonContentLayout.ImagePosition.Left, 10));

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);

		public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(Button), 0.0d);

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Button), default(string));

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Button), FontAttributes.None);

		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1d);

		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), Color.Default);

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);

		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button), default(ImageSource));

		[Obsolete("ImageProperty is obsolete as of 4.0.0. Please use ImageSourceProperty instead.")]
		public static readonly BindableProperty ImageProperty = ImageSourceProperty;

		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness));

		public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(Button), TextTransform.Default);

		static readonly BindablePropertyKey IsPressedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsPressed), typeof(bool), typeof(Button), default(bool));

		public static readonly BindableProperty IsPressedProperty = IsPressedPropertyKey.BindableProperty;

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public int CornerRadius
		{
			get => (int)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public double BorderWidth
		{
			get => (double)GetValue(BorderWidthProperty);
			set => SetValue(BorderWidthProperty, value);
		}

		[TypeConverter(typeof(ButtonContentTypeConverter))]
		public ButtonContentLayout ContentLayout
		{
			get => (ButtonContentLayout)GetValue(ContentLayoutProperty);
			set => SetValue(ContentLayoutProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public ImageSource ImageSource
		{
			get => (ImageSource)GetValue(ImageSourceProperty);
			set => SetValue(ImageSourceProperty, value);
		}

		[Obsolete("Image is obsolete as of 4.0.0. Please use ImageSource instead.")]
		public FileImageSource Image
		{
			get => GetValue(ImageProperty) as FileImageSource;
			set => SetValue(ImageProperty, value);
		}

		public bool IsPressed => (bool)GetValue(IsPressedProperty);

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

		public FontAttributes FontAttributes
		{
			get => (FontAttributes)GetValue(FontAttributesProperty);
			set => SetValue(FontAttributesProperty, value);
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

		public TextTransform TextTransform
		{
			get => (TextTransform)GetValue(TextTransformProperty);
			set => SetValue(TextTransformProperty, value);
		}

		public event EventHandler Clicked;

		public event EventHandler Pressed;

		public event EventHandler Released;

		internal override bool IsEnabledCore => base.IsEnabledCore && (Command?.CanExecute(CommandParameter) ?? true);

		/// <summary>A tap: runs Command with CommandParameter, then raises Clicked, when the button is enabled.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendClicked()
		{
			if (!IsEnabled)
				return;
			Command?.Execute(CommandParameter);
			Clicked?.Invoke(this, EventArgs.Empty);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPressed()
		{
			if (!IsEnabled)
				return;
			SetValue(IsPressedPropertyKey, true);
			ChangeVisualState();
			Pressed?.Invoke(this, EventArgs.Empty);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendReleased()
		{
			if (!IsEnabled)
				return;
			SetValue(IsPressedPropertyKey, false);
			ChangeVisualState();
			Released?.Invoke(this, EventArgs.Empty);
		}

		protected internal override void ChangeVisualState()
		{
			if (IsEnabled && IsPressed)
				VisualStateManager.GoToState(this, PressedVisualState);
			else
				base.ChangeVisualState();
		}

		void OnCommandCanExecuteChanged(object sender, EventArgs e) => RefreshIsEnabledProperty();
	}

	public class ImageButton : View
	{
		public const string PressedVisualState = "Pressed";

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null,
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is ICommand command)
					command.CanExecuteChanged -= ((ImageButton)bindable).OnCommandCanExecuteChanged;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var button = (ImageButton)bindable;
				if (newValue is ICommand command)
					command.CanExecuteChanged += button.OnCommandCanExecuteChanged;
				button.RefreshIsEnabledProperty();
			});

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ImageButton), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ImageButton)bindable).RefreshIsEnabledProperty());

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(ImageButton), 0);

		public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ImageButton), -1d);

		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ImageButton), Color.Default);

		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), default(ImageSource));

		public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(ImageButton), Aspect.AspectFit);

		public static readonly BindableProperty IsOpaqueProperty = BindableProperty.Create(nameof(IsOpaque), typeof(bool), typeof(ImageButton), false);

		static readonly BindablePropertyKey IsLoadingPropertyKey = BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(ImageButton), default(bool));

		public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

		static readonly BindablePropertyKey IsPressedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsPressed), typeof(bool), typeof(ImageButton), default(bool));

		public static readonly BindableProperty IsPressedProperty = IsPressedPropertyKey.BindableProperty;

		public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ImageButton), default(Thickness));

		public Color BorderColor
		{
			get => (Color)GetValue(BorderColorProperty);
			set => SetValue(BorderColorProperty, value);
		}

		public int CornerRadius
		{
			get => (int)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public double BorderWidth
		{
			get => (double)GetValue(BorderWidthProperty);
			set => SetValue(BorderWidthProperty, value);
		}

		public Aspect Aspect
		{
			get => (Aspect)GetValue(AspectProperty);
			set => SetValue(AspectProperty, value);
		}

		public bool IsLoading => (bool)GetValue(IsLoadingProperty);

		public bool IsPressed => (bool)GetValue(IsPressedProperty);

		public bool IsOpaque
		{
			get => (bool)GetValue(IsOpaqueProperty);
			set => SetValue(IsOpaqueProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public event EventHandler Clicked;

		public event EventHandler Pressed;

		public event EventHandler Released;

		internal override bool IsEnabledCore => base.IsEnabledCore && (Command?.CanExecute(CommandParameter) ?? true);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendClicked()
		{
			if (!IsEnabled)
				return;
			Command?.Execute(CommandParameter);
			Clicked?.Invoke(this, EventArgs.Empty);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendPressed()
		{
			if (!IsEnabled)
				return;
			SetValue(IsPressedPropertyKey, true);
			ChangeVisualState();
			Pressed?.Invoke(this, EventArgs.Empty);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendReleased()
		{
			if (!IsEnabled)
				return;
			SetValue(IsPressedPropertyKey, false);
			ChangeVisualState();
			Released?.Invoke(this, EventArgs.Empty);
		}

		protected internal override void ChangeVisualState()
		{
			if (IsEnabled && IsPressed)
				VisualStateManager.GoToState(this, PressedVisualState);
			else
				base.ChangeVisualState();
		}

		void OnCommandCanExecuteChanged(object sender, EventArgs e) => RefreshIsEnabledProperty();
	}

	public class Image : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), default(ImageSource),
			propertyChanging: (bindable, oldValue, newValue) =>
			{
				if (oldValue is ImageSource old)
					old.Parent = null;
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (newValue is ImageSource source)
					source.Parent = (Element)bindable;
				((Image)bindable).InvalidateMeasure();
			});

		public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image), Aspect.AspectFit);

		public static readonly BindableProperty IsOpaqueProperty = BindableProperty.Create(nameof(IsOpaque), typeof(bool), typeof(Image), false);

		static readonly BindablePropertyKey IsLoadingPropertyKey = BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(Image), default(bool));

		public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

		public static readonly BindableProperty IsAnimationPlayingProperty = BindableProperty.Create(nameof(IsAnimationPlaying), typeof(bool), typeof(Image), false);

		public Aspect Aspect
		{
			get => (Aspect)GetValue(AspectProperty);
			set => SetValue(AspectProperty, value);
		}

		public bool IsLoading => (bool)GetValue(IsLoadingProperty);

		public bool IsOpaque
		{
			get => (bool)GetValue(IsOpaqueProperty);
			set => SetValue(IsOpaqueProperty, value);
		}

		public bool IsAnimationPlaying
		{
			get => (bool)GetValue(IsAnimationPlayingProperty);
			set => SetValue(IsAnimationPlayingProperty, value);
		}

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetIsLoading(bool isLoading) => SetValue(IsLoadingPropertyKey, isLoading);

		protected override void OnBindingContextChanged()
		{
			if (Source != null)
				SetInheritedBindingContext(Source, BindingContext);
			base.OnBindingContextChanged();
		}
	}

	public class InputView : View
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), default(string), BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((InputView)bindable).OnTextChanged((string)oldValue, (string)newValue));

		public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default,
			coerceValue: (o, v) => (Keyboard)v ?? Keyboard.Default);

		public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Create(nameof(IsSpellCheckEnabled), typeof(bool), typeof(InputView), true);

		public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(int), int.MaxValue);

		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView), false);

		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), default(string));

		public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), Color.Default);

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), Color.Default);

		public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(InputView), 0.0d);

		public static readonly BindableProperty TextTransformProperty = BindableProperty.Create(nameof(TextTransform), typeof(TextTransform), typeof(InputView), TextTransform.Default);

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(InputView), default(string));

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(InputView), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(InputView), FontAttributes.None);

		internal InputView()
		{
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Keyboard Keyboard
		{
			get => (Keyboard)GetValue(KeyboardProperty);
			set => SetValue(KeyboardProperty, value);
		}

		public bool IsSpellCheckEnabled
		{
			get => (bool)GetValue(IsSpellCheckEnabledProperty);
			set => SetValue(IsSpellCheckEnabledProperty, value);
		}

		public int MaxLength
		{
			get => (int)GetValue(MaxLengthProperty);
			set => SetValue(MaxLengthProperty, value);
		}

		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public string Placeholder
		{
			get => (string)GetValue(PlaceholderProperty);
			set => SetValue(PlaceholderProperty, value);
		}

		public Color PlaceholderColor
		{
			get => (Color)GetValue(PlaceholderColorProperty);
			set => SetValue(PlaceholderColorProperty, value);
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

		public TextTransform TextTransform
		{
			get => (TextTransform)GetValue(TextTransformProperty);
			set => SetValue(TextTransformProperty, value);
		}

		public FontAttributes FontAttributes
		{
			get => (FontAttributes)GetValue(FontAttributesProperty);
			set => SetValue(FontAttributesProperty, value);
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

		public event EventHandler<TextChangedEventArgs> TextChanged;

		protected virtual void OnTextChanged(string oldValue, string newValue) => TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
	}

	public partial class Entry : InputView
	{
		public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(Entry), ReturnType.Default);

		public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry), default(ICommand));

		public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Create(nameof(ReturnCommandParameter), typeof(object), typeof(Entry), default(object));

		public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), default(bool));

		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Entry), TextAlignment.Start);

		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Entry), TextAlignment.Center);

		public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(Entry), true);

		public static readonly BindableProperty CursorPositionProperty = BindableProperty.Create(nameof(CursorPosition), typeof(int), typeof(Entry), 0, validateValue: (b, v) => (int)v >= 0);

		public static readonly BindableProperty SelectionLengthProperty = BindableProperty.Create(nameof(SelectionLength), typeof(int), typeof(Entry), 0, validateValue: (b, v) => (int)v >= 0);

		public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Create(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(Entry), ClearButtonVisibility.Never);

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}

		public TextAlignment VerticalTextAlignment
		{
			get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
			set => SetValue(VerticalTextAlignmentProperty, value);
		}

		public bool IsPassword
		{
			get => (bool)GetValue(IsPasswordProperty);
			set => SetValue(IsPasswordProperty, value);
		}

		public ReturnType ReturnType
		{
			get => (ReturnType)GetValue(ReturnTypeProperty);
			set => SetValue(ReturnTypeProperty, value);
		}

		public ICommand ReturnCommand
		{
			get => (ICommand)GetValue(ReturnCommandProperty);
			set => SetValue(ReturnCommandProperty, value);
		}

		public object ReturnCommandParameter
		{
			get => GetValue(ReturnCommandParameterProperty);
			set => SetValue(ReturnCommandParameterProperty, value);
		}

		public bool IsTextPredictionEnabled
		{
			get => (bool)GetValue(IsTextPredictionEnabledProperty);
			set => SetValue(IsTextPredictionEnabledProperty, value);
		}

		public int CursorPosition
		{
			get => (int)GetValue(CursorPositionProperty);
			set => SetValue(CursorPositionProperty, value);
		}

		public int SelectionLength
		{
			get => (int)GetValue(SelectionLengthProperty);
			set => SetValue(SelectionLengthProperty, value);
		}

		public ClearButtonVisibility ClearButtonVisibility
		{
			get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty);
			set => SetValue(ClearButtonVisibilityProperty, value);
		}

		public event EventHandler Completed;

		/// <summary>The user finished editing (the return key): raises Completed, then runs ReturnCommand.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCompleted()
		{
			if (!IsEnabled)
				return;
			Completed?.Invoke(this, EventArgs.Empty);
			if (ReturnCommand != null && ReturnCommand.CanExecute(ReturnCommandParameter))
				ReturnCommand.Execute(ReturnCommandParameter);
		}
	}

	public class Editor : InputView
	{
		public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create(nameof(AutoSize), typeof(EditorAutoSizeOption), typeof(Editor), EditorAutoSizeOption.Disabled);

		public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create(nameof(IsTextPredictionEnabled), typeof(bool), typeof(Editor), true);

		public EditorAutoSizeOption AutoSize
		{
			get => (EditorAutoSizeOption)GetValue(AutoSizeProperty);
			set => SetValue(AutoSizeProperty, value);
		}

		public bool IsTextPredictionEnabled
		{
			get => (bool)GetValue(IsTextPredictionEnabledProperty);
			set => SetValue(IsTextPredictionEnabledProperty, value);
		}

		public event EventHandler Completed;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendCompleted()
		{
			if (IsEnabled)
				Completed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class SearchBar : InputView
	{
		public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar), null);

		public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.Create(nameof(SearchCommandParameter), typeof(object), typeof(SearchBar), null);

		public static readonly BindableProperty CancelButtonColorProperty = BindableProperty.Create(nameof(CancelButtonColor), typeof(Color), typeof(SearchBar), default(Color));

		public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SearchBar), TextAlignment.Start);

		public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(SearchBar), TextAlignment.Center);

		public Color CancelButtonColor
		{
			get => (Color)GetValue(CancelButtonColorProperty);
			set => SetValue(CancelButtonColorProperty, value);
		}

		public TextAlignment HorizontalTextAlignment
		{
			get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
			set => SetValue(HorizontalTextAlignmentProperty, value);
		}

		public TextAlignment VerticalTextAlignment
		{
			get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
			set => SetValue(VerticalTextAlignmentProperty, value);
		}

		public ICommand SearchCommand
		{
			get => (ICommand)GetValue(SearchCommandProperty);
			set => SetValue(SearchCommandProperty, value);
		}

		public object SearchCommandParameter
		{
			get => GetValue(SearchCommandParameterProperty);
			set => SetValue(SearchCommandParameterProperty, value);
		}

		public event EventHandler SearchButtonPressed;

		/// <summary>The search key: runs SearchCommand, then raises SearchButtonPressed.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnSearchButtonPressed()
		{
			ICommand cmd = SearchCommand;
			if (cmd != null && !cmd.CanExecute(SearchCommandParameter))
				return;
			cmd?.Execute(SearchCommandParameter);
			SearchButtonPressed?.Invoke(this, EventArgs.Empty);
		}
	}

	public class Switch : View
	{
		public const string SwitchOnVisualState = "On";
		public const string SwitchOffVisualState = "Off";

		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				((Switch)bindable).Toggled?.Invoke(bindable, new ToggledEventArgs((bool)newValue));
				((Switch)bindable).ChangeVisualState();
			});

		public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(Switch), Color.Default);

		public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Switch), Color.Default);

		public Color OnColor
		{
			get => (Color)GetValue(OnColorProperty);
			set => SetValue(OnColorProperty, value);
		}

		public Color ThumbColor
		{
			get => (Color)GetValue(ThumbColorProperty);
			set => SetValue(ThumbColorProperty, value);
		}

		public bool IsToggled
		{
			get => (bool)GetValue(IsToggledProperty);
			set => SetValue(IsToggledProperty, value);
		}

		public event EventHandler<ToggledEventArgs> Toggled;

		protected internal override void ChangeVisualState()
		{
			base.ChangeVisualState();
			if (IsEnabled)
				VisualStateManager.GoToState(this, IsToggled ? SwitchOnVisualState : SwitchOffVisualState);
		}
	}

	public class CheckBox : View
	{
		public const string IsCheckedVisualState = "IsChecked";

		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				((CheckBox)bindable).CheckedChanged?.Invoke(bindable, new CheckedChangedEventArgs((bool)newValue));
				((CheckBox)bindable).ChangeVisualState();
			});

		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox), Color.Default);

		public Color Color
		{
			get => (Color)GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public bool IsChecked
		{
			get => (bool)GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

		protected internal override void ChangeVisualState()
		{
			if (IsEnabled && IsChecked)
				VisualStateManager.GoToState(this, IsCheckedVisualState);
			else
				base.ChangeVisualState();
		}
	}

	public class Slider : View
	{
		/// <summary>
		/// This stub has no validateValue on Minimum or Maximum, so a Minimum at or above Maximum
		/// is stored as given. Xamarin.Forms rejects such a value and SetValue throws
		/// ArgumentException.
		/// </summary>
		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(Slider), 0d,
			coerceValue: (bindable, value) =>
			{
				var slider = (Slider)bindable;
				slider.Value = Math.Max((double)value, slider.Value);
				return value;
			});

		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(Slider), 1d,
			coerceValue: (bindable, value) =>
			{
				var slider = (Slider)bindable;
				slider.Value = Math.Min((double)value, slider.Value);
				return value;
			});

		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d, BindingMode.TwoWay,
			coerceValue: (bindable, value) =>
			{
				var slider = (Slider)bindable;
				return Math.Min(slider.Maximum, Math.Max((double)value, slider.Minimum));
			},
			propertyChanged: (bindable, oldValue, newValue) => ((Slider)bindable).ValueChanged?.Invoke(bindable, new ValueChangedEventArgs((double)oldValue, (double)newValue)));

		public static readonly BindableProperty MinimumTrackColorProperty = BindableProperty.Create(nameof(MinimumTrackColor), typeof(Color), typeof(Slider), Color.Default);

		public static readonly BindableProperty MaximumTrackColorProperty = BindableProperty.Create(nameof(MaximumTrackColor), typeof(Color), typeof(Slider), Color.Default);

		public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Slider), Color.Default);

		public Slider()
		{
		}

		public Slider(double min, double max, double val)
		{
			if (min >= max)
				throw new ArgumentOutOfRangeException(nameof(min));
			if (max > Minimum)
			{
				Maximum = max;
				Minimum = min;
			}
			else
			{
				Minimum = min;
				Maximum = max;
			}
			Value = val.Clamp(min, max);
		}

		public Color MinimumTrackColor
		{
			get => (Color)GetValue(MinimumTrackColorProperty);
			set => SetValue(MinimumTrackColorProperty, value);
		}

		public Color MaximumTrackColor
		{
			get => (Color)GetValue(MaximumTrackColorProperty);
			set => SetValue(MaximumTrackColorProperty, value);
		}

		public Color ThumbColor
		{
			get => (Color)GetValue(ThumbColorProperty);
			set => SetValue(ThumbColorProperty, value);
		}

		public double Maximum
		{
			get => (double)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}

		public double Minimum
		{
			get => (double)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public double Value
		{
			get => (double)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;
	}

	public class Stepper : View
	{
		/// <summary>
		/// As with Slider, this stub has no validateValue on Maximum or Minimum, so the two can
		/// cross. Xamarin.Forms rejects a Maximum not above Minimum, and a Minimum not below
		/// Maximum, with ArgumentException.
		/// </summary>
		public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(Stepper), 100.0,
			coerceValue: (bindable, value) =>
			{
				var stepper = (Stepper)bindable;
				stepper.Value = Math.Min((double)value, stepper.Value);
				return value;
			});

		public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(Stepper), 0.0,
			coerceValue: (bindable, value) =>
			{
				var stepper = (Stepper)bindable;
				stepper.Value = Math.Max((double)value, stepper.Value);
				return value;
			});

		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Stepper), 0.0, BindingMode.TwoWay,
			coerceValue: (bindable, value) =>
			{
				var stepper = (Stepper)bindable;
				return Math.Min(stepper.Maximum, Math.Max((double)value, stepper.Minimum));
			},
			propertyChanged: (bindable, oldValue, newValue) => ((Stepper)bindable).ValueChanged?.Invoke(bindable, new ValueChangedEventArgs((double)oldValue, (double)newValue)));

		public static readonly BindableProperty IncrementProperty = BindableProperty.Create(nameof(Increment), typeof(double), typeof(Stepper), 1.0);

		public double Increment
		{
			get => (double)GetValue(IncrementProperty);
			set => SetValue(IncrementProperty, value);
		}

		public double Maximum
		{
			get => (double)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}

		public double Minimum
		{
			get => (double)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public double Value
		{
			get => (double)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;
	}

	public class DatePicker : View
	{
		public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePicker), "d");

		public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
			coerceValue: (bindable, value) =>
			{
				var picker = (DatePicker)bindable;
				DateTime dateValue = ((DateTime)value).Date;
				if (dateValue > picker.MaximumDate)
					dateValue = picker.MaximumDate;
				if (dateValue < picker.MinimumDate)
					dateValue = picker.MinimumDate;
				return dateValue;
			},
			propertyChanged: (bindable, oldValue, newValue) => ((DatePicker)bindable).DateSelected?.Invoke(bindable, new DateChangedEventArgs((DateTime)oldValue, (DateTime)newValue)),
			defaultValueCreator: bindable => DateTime.Today);

		public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePicker), new DateTime(1900, 1, 1));

		public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePicker), new DateTime(2100, 12, 31));

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DatePicker), Color.Default);

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(DatePicker), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		public DateTime Date
		{
			get => (DateTime)GetValue(DateProperty);
			set => SetValue(DateProperty, value);
		}

		public string Format
		{
			get => (string)GetValue(FormatProperty);
			set => SetValue(FormatProperty, value);
		}

		public DateTime MaximumDate
		{
			get => (DateTime)GetValue(MaximumDateProperty);
			set => SetValue(MaximumDateProperty, value);
		}

		public DateTime MinimumDate
		{
			get => (DateTime)GetValue(MinimumDateProperty);
			set => SetValue(MinimumDateProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public event EventHandler<DateChangedEventArgs> DateSelected;
	}

	public class TimePicker : View
	{
		public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(TimePicker), "t");

		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TimePicker), Color.Default);

		public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePicker), new TimeSpan(0), BindingMode.TwoWay,
			validateValue: (bindable, value) =>
			{
				var time = (TimeSpan)value;
				return time.TotalHours < 24 && time.TotalMilliseconds >= 0;
			});

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TimePicker), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		public string Format
		{
			get => (string)GetValue(FormatProperty);
			set => SetValue(FormatProperty, value);
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		public TimeSpan Time
		{
			get => (TimeSpan)GetValue(TimeProperty);
			set => SetValue(TimeProperty, value);
		}

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}
	}

	public class Picker : View
	{
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), Color.Default);

		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker), default(string));

		public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(Picker), default(Color));

		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
			coerceValue: (bindable, value) =>
			{
				var picker = (Picker)bindable;
				return picker.Items == null ? -1 : ((int)value).Clamp(-1, picker.Items.Count - 1);
			},
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var picker = (Picker)bindable;
				// This stub raises SelectedIndexChanged before UpdateSelectedItem, so handlers
				// still read the previous SelectedItem. Xamarin.Forms updates SelectedItem first
				// and then raises the event.
				picker.SelectedIndexChanged?.Invoke(bindable, EventArgs.Empty);
				picker.UpdateSelectedItem((int)newValue);
			});

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), default(IList),
			propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).OnItemsSourceChanged((IList)oldValue, (IList)newValue));

		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var picker = (Picker)bindable;
				picker.SelectedIndex = picker.ItemsSource != null ? picker.ItemsSource.IndexOf(newValue) : picker.Items.IndexOf(newValue as string);
			});

		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Picker), -1.0,
			defaultValueCreator: bindable => Device.GetNamedSize(NamedSize.Default, (Element)bindable));

		/// <summary>
		/// In this stub Items stays writable while ItemsSource is set. ResetItems later overwrites
		/// those changes. Xamarin.Forms throws InvalidOperationException on any change to Items
		/// while ItemsSource is set.
		/// </summary>
		readonly ObservableCollection<string> _items = new ObservableCollection<string>();
		BindingBase _itemDisplayBinding;

		public Picker()
		{
			_items.CollectionChanged += (sender, e) =>
			{
				SelectedIndex = SelectedIndex.Clamp(-1, Items.Count - 1);
				UpdateSelectedItem(SelectedIndex);
			};
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public Color TitleColor
		{
			get => (Color)GetValue(TitleColorProperty);
			set => SetValue(TitleColorProperty, value);
		}

		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public BindingBase ItemDisplayBinding
		{
			get => _itemDisplayBinding;
			set
			{
				if (_itemDisplayBinding == value)
					return;
				OnPropertyChanging();
				_itemDisplayBinding = value;
				ResetItems();
				OnPropertyChanged();
			}
		}

		public IList<string> Items => _items;

		public IList ItemsSource
		{
			get => (IList)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		public object SelectedItem
		{
			get => GetValue(SelectedItemProperty);
			set => SetValue(SelectedItemProperty, value);
		}

		public event EventHandler SelectedIndexChanged;

		void OnItemsSourceChanged(IList oldValue, IList newValue)
		{
			if (oldValue is INotifyCollectionChanged oldObservable)
				oldObservable.CollectionChanged -= OnCollectionChanged;
			if (newValue is INotifyCollectionChanged newObservable)
				newObservable.CollectionChanged += OnCollectionChanged;
			ResetItems();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

		void ResetItems()
		{
			if (ItemsSource == null)
				return;
			_items.Clear();
			foreach (object item in ItemsSource)
				_items.Add(GetDisplayMember(item));
			UpdateSelectedItem(SelectedIndex);
		}

		string GetDisplayMember(object item)
		{
			if (ItemDisplayBinding == null)
				return item?.ToString();
			var display = new DisplayHolder { BindingContext = item };
			display.SetBinding(DisplayHolder.ValueProperty, ItemDisplayBinding.Clone());
			return display.Value?.ToString();
		}

		void UpdateSelectedItem(int index)
		{
			if (index == -1)
			{
				SelectedItem = null;
				return;
			}
			if (ItemsSource != null)
			{
				SelectedItem = index < ItemsSource.Count ? ItemsSource[index] : null;
				return;
			}
			SelectedItem = index < Items.Count ? Items[index] : null;
		}

		sealed class DisplayHolder : BindableObject
		{
			public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(DisplayHolder), null);

			public object Value => GetValue(ValueProperty);
		}
	}

	public class ActivityIndicator : View
	{
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), default(bool));

		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);

		public Color Color
		{
			get => (Color)GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public bool IsRunning
		{
			get => (bool)GetValue(IsRunningProperty);
			set => SetValue(IsRunningProperty, value);
		}
	}

	public class ProgressBar : View
	{
		public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar), Color.Default);

		public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
			coerceValue: (bo, v) => ((double)v).Clamp(0, 1));

		public Color ProgressColor
		{
			get => (Color)GetValue(ProgressColorProperty);
			set => SetValue(ProgressColorProperty, value);
		}

		public double Progress
		{
			get => (double)GetValue(ProgressProperty);
			set => SetValue(ProgressProperty, value);
		}

		/// <summary>
		/// This stub sets Progress at once, ignores length and easing, and returns an already
		/// finished task holding true. Xamarin.Forms animates Progress over length milliseconds
		/// with the given easing, and its task completes only when that animation ends.
		/// </summary>
		public Task<bool> ProgressTo(double value, uint length, Easing easing)
		{
			Progress = value;
			return Task.FromResult(true);
		}
	}

	public class BoxView : View
	{
		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView), default(CornerRadius));

		public Color Color
		{
			get => (Color)GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}
	}

	/// <summary>
	/// This stub has no BounceIn, BounceOut, SpringIn or SpringOut, unlike Xamarin.Forms, which
	/// provides them as static Easing fields.
	/// </summary>
	public class Easing
	{
		readonly Func<double, double> _easingFunc;

		public static readonly Easing Linear = new Easing(x => x);
		public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5f));
		public static readonly Easing SinIn = new Easing(x => 1.0f - Math.Cos(x * Math.PI * 0.5f));
		public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0f + 0.5f);
		public static readonly Easing CubicIn = new Easing(x => x * x * x);
		public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0f, 3.0f) + 1.0f);
		public static readonly Easing CubicInOut = new Easing(x => x < 0.5f ? Math.Pow(x * 2.0f, 3.0f) / 2.0f : (Math.Pow((x - 1) * 2.0f, 3.0f) + 2.0f) / 2.0f);

		public Easing(Func<double, double> easingFunc) => _easingFunc = easingFunc ?? throw new ArgumentNullException(nameof(easingFunc));

		public double Ease(double v) => _easingFunc(v);

		public static implicit operator Easing(Func<double, double> func) => new Easing(func);
	}

	static class NumericExtensions
	{
		public static double Clamp(this double self, double min, double max) => Math.Min(max, Math.Max(self, min));

		public static int Clamp(this int self, int min, int max) => Math.Min(max, Math.Max(self, min));
	}

	[TypeConverter(typeof(WebViewSourceTypeConverter))]
	public abstract class WebViewSource : BindableObject
	{
		public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };

		public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };

		protected void OnSourceChanged() => SourceChanged?.Invoke(this, EventArgs.Empty);

		internal event EventHandler SourceChanged;
	}

	public class UrlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), default(string),
			propertyChanged: (bindable, oldvalue, newValue) => ((UrlWebViewSource)bindable).OnSourceChanged());

		public string Url
		{
			get => (string)GetValue(UrlProperty);
			set => SetValue(UrlProperty, value);
		}
	}

	public class HtmlWebViewSource : WebViewSource
	{
		public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), default(string),
			propertyChanged: (bindable, oldvalue, newValue) => ((HtmlWebViewSource)bindable).OnSourceChanged());

		public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), default(string),
			propertyChanged: (bindable, oldvalue, newValue) => ((HtmlWebViewSource)bindable).OnSourceChanged());

		public string BaseUrl
		{
			get => (string)GetValue(BaseUrlProperty);
			set => SetValue(BaseUrlProperty, value);
		}

		public string Html
		{
			get => (string)GetValue(HtmlProperty);
			set => SetValue(HtmlProperty, value);
		}
	}

	public class WebNavigationEventArgs : EventArgs
	{
		protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
		{
			NavigationEvent = navigationEvent;
			Source = source;
			Url = url;
		}

		public WebNavigationEvent NavigationEvent { get; }

		public WebViewSource Source { get; }

		public string Url { get; }
	}

	public class WebNavigatingEventArgs : WebNavigationEventArgs
	{
		public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
		{
		}

		public bool Cancel { get; set; }
	}

	public class WebNavigatedEventArgs : WebNavigationEventArgs
	{
		public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) => Result = result;

		public WebNavigationResult Result { get; }
	}

	public class WebView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), default(WebViewSource),
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (newValue is WebViewSource source)
					SetInheritedBindingContext(source, bindable.BindingContext);
			});

		static readonly BindablePropertyKey CanGoBackPropertyKey = BindableProperty.CreateReadOnly(nameof(CanGoBack), typeof(bool), typeof(WebView), false);

		public static readonly BindableProperty CanGoBackProperty = CanGoBackPropertyKey.BindableProperty;

		static readonly BindablePropertyKey CanGoForwardPropertyKey = BindableProperty.CreateReadOnly(nameof(CanGoForward), typeof(bool), typeof(WebView), false);

		public static readonly BindableProperty CanGoForwardProperty = CanGoForwardPropertyKey.BindableProperty;

		public bool CanGoBack => (bool)GetValue(CanGoBackProperty);

		public bool CanGoForward => (bool)GetValue(CanGoForwardProperty);

		[TypeConverter(typeof(WebViewSourceTypeConverter))]
		public WebViewSource Source
		{
			get => (WebViewSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public event EventHandler<WebNavigatedEventArgs> Navigated;

		public event EventHandler<WebNavigatingEventArgs> Navigating;

		public event EventHandler<EvalRequested> EvalRequested;

		public event EventHandler GoBackRequested;

		public event EventHandler GoForwardRequested;

		public event EventHandler ReloadRequested;

		public void Eval(string script) => EvalRequested?.Invoke(this, new EvalRequested(script));

		/// <summary>The host's browser runs the script in its page and answers with the result.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public event EvaluateJavaScriptDelegate EvaluateJavaScriptRequested;

		public async Task<string> EvaluateJavaScriptAsync(string script)
		{
			// This stub hands the script to the handler unchanged and returns its answer as is.
			// Xamarin.Forms wraps the script in a try/JSON.stringify(eval(...)) call on platforms
			// other than Android and post-processes the answer.
			var handler = EvaluateJavaScriptRequested;
			return handler == null ? null : await handler(script);
		}

		public void GoBack() => GoBackRequested?.Invoke(this, EventArgs.Empty);

		public void GoForward() => GoForwardRequested?.Invoke(this, EventArgs.Empty);

		public void Reload() => ReloadRequested?.Invoke(this, EventArgs.Empty);

		/// <summary>The host's browser is about to load a page; returns false when a handler cancels.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool SendNavigating(WebNavigatingEventArgs args)
		{
			Navigating?.Invoke(this, args);
			return !args.Cancel;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetCanGoBack(bool value) => SetValue(CanGoBackPropertyKey, value);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetCanGoForward(bool value) => SetValue(CanGoForwardPropertyKey, value);

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (Source != null)
				SetInheritedBindingContext(Source, BindingContext);
		}
	}
}

namespace Xamarin.Forms.Internals
{
	public delegate Task<string> EvaluateJavaScriptDelegate(string script);

	public class EvalRequested : EventArgs
	{
		public EvalRequested(string script) => Script = script;

		public string Script { get; }
	}
}
