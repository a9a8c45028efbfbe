// Stands in for Xamarin.Forms: OnPlatform<T>, On and OnIdiom<T>.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Forms
{
	[ContentProperty(nameof(Platforms))]
	public class OnPlatform<T>
	{
		T _android;
		T _ios;
		T _winPhone;
		T _default;
		bool _hasDefault;
		bool _useLegacyFallback;

		public OnPlatform()
		{
			Platforms = new List<On>();
		}

		[Obsolete]
		public T Android
		{
			get => _android;
			set
			{
				_useLegacyFallback = true;
				_android = value;
			}
		}

		[Obsolete]
		public T iOS
		{
			get => _ios;
			set
			{
				_useLegacyFallback = true;
				_ios = value;
			}
		}

		[Obsolete]
		public T WinPhone
		{
			get => _winPhone;
			set
			{
				_useLegacyFallback = true;
				_winPhone = value;
			}
		}

		public T Default
		{
			get => _default;
			set
			{
				_hasDefault = true;
				_default = value;
			}
		}

		public IList<On> Platforms { get; private set; }

		public static implicit operator T(OnPlatform<T> onPlatform)
		{
			foreach (On onPlat in onPlatform.Platforms)
			{
				if (onPlat.Platform == null || !onPlat.Platform.Contains(Device.RuntimePlatform))
					continue;
				return ConvertValue(onPlat.Value);
			}
			if (!onPlatform._useLegacyFallback)
				return onPlatform._hasDefault ? onPlatform._default : default(T);
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return onPlatform._android;
				case Device.iOS:
					return onPlatform._ios;
				case Device.UWP:
					return onPlatform._winPhone;
				default:
					return onPlatform._hasDefault ? onPlatform._default : default(T);
			}
		}

		internal static T ConvertValue(object value)
		{
			if (value == null || value is T)
				return (T)value;
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value is string text)
			{
				TypeConverter converter = TypeConversion.GetConverter(type);
				if (converter != null)
					return (T)converter.ConvertFromInvariantString(text);
				if (type.IsEnum)
					return (T)Enum.Parse(type, text);
			}
			var cast = TypeConversion.GetImplicitConversionOperator(type, value.GetType(), type);
			if (cast != null)
				return (T)cast.Invoke(null, new[] { value });
			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}

	[ContentProperty(nameof(Value))]
	public class On
	{
		[TypeConverter(typeof(ListStringTypeConverter))]
		public IList<string> Platform { get; set; }

		public object Value { get; set; }
	}

	public class OnIdiom<T>
	{
		public T Phone { get; set; }

		public T Tablet { get; set; }

		public T Desktop { get; set; }

		public T TV { get; set; }

		public T Watch { get; set; }

		public static implicit operator T(OnIdiom<T> onIdiom)
		{
			switch (Device.Idiom)
			{
				case TargetIdiom.Tablet:
					return onIdiom.Tablet;
				case TargetIdiom.Desktop:
					return onIdiom.Desktop;
				case TargetIdiom.TV:
					return onIdiom.TV;
				case TargetIdiom.Watch:
					return onIdiom.Watch;
				default:
					return onIdiom.Phone;
			}
		}
	}
}
