// Stands in for Xamarin.Forms: BindableProperty, BindablePropertyKey, BindingMode and the property-changing event types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	public enum BindingMode
	{
		Default,
		TwoWay,
		OneWay,
		OneWayToSource,
		OneTime
	}

	public class PropertyChangingEventArgs : EventArgs
	{
		public PropertyChangingEventArgs(string propertyName) => PropertyName = propertyName;

		public virtual string PropertyName { get; }
	}

	public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

		public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

		public delegate object CoerceValueDelegate(BindableObject bindable, object value);

		public delegate object CreateDefaultValueDelegate(BindableObject bindable);

		public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

		internal delegate void BindablePropertyBindingChanging(BindableObject bindable, BindingBase oldValue, BindingBase newValue);

		public static readonly object UnsetValue = new object();

		static readonly Dictionary<Type, Type[]> SimpleConvertTypes = new Dictionary<Type, Type[]>
		{
			{ typeof(sbyte), new[] { typeof(string), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(byte), new[] { typeof(string), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(short), new[] { typeof(string), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(ushort), new[] { typeof(string), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(int), new[] { typeof(string), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(uint), new[] { typeof(string), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(long), new[] { typeof(string), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(char), new[] { typeof(string), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(float), new[] { typeof(string), typeof(double) } },
			{ typeof(ulong), new[] { typeof(string), typeof(float), typeof(double), typeof(decimal) } }
		};

		BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode, ValidateValueDelegate validateValue,
			BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging, CoerceValueDelegate coerceValue, BindablePropertyBindingChanging bindingChanging,
			bool isReadOnly, CreateDefaultValueDelegate defaultValueCreator)
		{
			if (propertyName == null)
				throw new ArgumentNullException(nameof(propertyName));
			if (ReferenceEquals(returnType, null))
				throw new ArgumentNullException(nameof(returnType));
			if (ReferenceEquals(declaringType, null))
				throw new ArgumentNullException(nameof(declaringType));
			if (defaultBindingMode != BindingMode.Default && defaultBindingMode != BindingMode.OneWay && defaultBindingMode != BindingMode.OneWayToSource && defaultBindingMode != BindingMode.TwoWay && defaultBindingMode != BindingMode.OneTime)
				throw new ArgumentException("Not a valid type of BindingMode", nameof(defaultBindingMode));

			if (defaultValue == null && Nullable.GetUnderlyingType(returnType) == null && returnType.IsValueType)
				defaultValue = Activator.CreateInstance(returnType);
			PropertyName = propertyName;
			ReturnType = returnType;
			DeclaringType = declaringType;
			DefaultValue = defaultValue;
			// A default of another type that TryConvert can turn into the return type is converted
			// here. Xamarin.Forms throws for any default that is not an instance of the return
			// type.
			if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
			{
				object converted = defaultValue;
				if (!TryConvert(ref converted))
					throw new ArgumentException($"Default value did not match return type. Property: {returnType} {declaringType.Name}.{propertyName} Default value type: {defaultValue.GetType().Name}, ", nameof(defaultValue));
				DefaultValue = converted;
			}
			DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
			PropertyChanged = propertyChanged;
			PropertyChanging = propertyChanging;
			ValidateValue = validateValue;
			CoerceValue = coerceValue;
			BindingChanging = bindingChanging;
			IsReadOnly = isReadOnly;
			DefaultValueCreator = defaultValueCreator;
		}

		public Type DeclaringType { get; }

		public object DefaultValue { get; }

		public BindingMode DefaultBindingMode { get; }

		public bool IsReadOnly { get; }

		public string PropertyName { get; }

		public Type ReturnType { get; }

		internal BindablePropertyBindingChanging BindingChanging { get; }

		internal CoerceValueDelegate CoerceValue { get; }

		internal CreateDefaultValueDelegate DefaultValueCreator { get; }

		internal BindingPropertyChangedDelegate PropertyChanged { get; }

		internal BindingPropertyChangingDelegate PropertyChanging { get; }

		internal ValidateValueDelegate ValidateValue { get; }

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, null, false, defaultValueCreator);
		}

		internal static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode, ValidateValueDelegate validateValue,
			BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging, CoerceValueDelegate coerceValue, BindablePropertyBindingChanging bindingChanging,
			CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, bindingChanging, false, defaultValueCreator);
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, null, false, defaultValueCreator);
		}

		public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, null, true, defaultValueCreator));
		}

		public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, null, true, defaultValueCreator));
		}

		internal object GetDefaultValue(BindableObject bindable) => DefaultValueCreator != null ? DefaultValueCreator(bindable) : DefaultValue;

		internal bool TryConvert(ref object value)
		{
			Type type = ReturnType;
			if (value == null)
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

			Type valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
				return true;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsAssignableFrom(valueType))
				return true;
			if (SimpleConvertTypes.TryGetValue(valueType, out Type[] convertibleTo) && Array.IndexOf(convertibleTo, type) != -1)
			{
				value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return true;
			}
			MethodInfo cast = TypeConversion.GetImplicitConversionOperator(type, valueType, type) ?? TypeConversion.GetImplicitConversionOperator(valueType, valueType, type);
			if (cast != null)
			{
				value = cast.Invoke(null, new[] { value });
				return true;
			}
			if (value is string s)
			{
				// Any type with a TypeConverter attribute takes a string here. Xamarin.Forms
				// converts strings this way only for Uri.
				TypeConverter converter = TypeConversion.GetConverter(type);
				if (converter != null)
				{
					value = converter.ConvertFromInvariantString(s);
					return true;
				}
			}
			return false;
		}

		public override string ToString() => PropertyName;
	}

	public sealed class BindablePropertyKey
	{
		internal BindablePropertyKey(BindableProperty property)
		{
			BindableProperty = property ?? throw new ArgumentNullException(nameof(property));
		}

		public BindableProperty BindableProperty { get; }
	}

	static class TypeConversion
	{
		public static MethodInfo GetImplicitConversionOperator(Type onType, Type fromType, Type toType)
		{
			foreach (MethodInfo mi in onType.GetMethods(BindingFlags.Static | BindingFlags.Public))
			{
				if (mi.Name != "op_Implicit" || mi.ReturnType != toType)
					continue;
				ParameterInfo[] parameters = mi.GetParameters();
				if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(fromType))
					return mi;
			}
			return null;
		}

		public static TypeConverter GetConverter(MemberInfo member)
		{
			if (member == typeof(Uri))
				return new UriTypeConverter();
			var attribute = member.GetCustomAttributes<TypeConverterAttribute>(true).FirstOrDefault();
			return attribute == null ? null : (TypeConverter)Activator.CreateInstance(Type.GetType(attribute.ConverterTypeName, true));
		}
	}
}
