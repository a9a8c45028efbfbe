// Stands in for Xamarin.Forms: BindingBase, Binding, IValueConverter and the binding expression that follows a path through INotifyPropertyChanged sources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);

		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		BindingMode _mode = BindingMode.Default;
		string _stringFormat;
		object _targetNullValue;
		object _fallbackValue;

		internal BindingBase()
		{
		}

		public BindingMode Mode
		{
			get => _mode;
			set
			{
				if (value != BindingMode.Default && value != BindingMode.OneWay && value != BindingMode.OneWayToSource && value != BindingMode.TwoWay && value != BindingMode.OneTime)
					throw new ArgumentException("mode is not a valid BindingMode", nameof(value));
				ThrowIfApplied();
				_mode = value;
			}
		}

		public string StringFormat
		{
			get => _stringFormat;
			set { ThrowIfApplied(); _stringFormat = value; }
		}

		public object TargetNullValue
		{
			get => _targetNullValue;
			set { ThrowIfApplied(); _targetNullValue = value; }
		}

		public object FallbackValue
		{
			get => _fallbackValue;
			set { ThrowIfApplied(); _fallbackValue = value; }
		}

		internal bool IsApplied { get; private set; }

		protected void ThrowIfApplied()
		{
			if (IsApplied)
				throw new InvalidOperationException("Can not change a binding while it's applied");
		}

		internal virtual void Apply(bool fromTarget)
		{
			IsApplied = true;
		}

		internal virtual void Apply(object context, BindableObject bindObj, BindableProperty targetProperty, bool fromBindingContextChanged = false)
		{
			IsApplied = true;
		}

		internal abstract BindingBase Clone();

		internal virtual object GetSourceValue(object value, Type targetPropertyType)
		{
			if (value == null && TargetNullValue != null)
				return TargetNullValue;
			if (StringFormat != null && (targetPropertyType == typeof(string) || targetPropertyType == typeof(object)))
				return string.Format(StringFormat, value);
			return value;
		}

		internal virtual object GetTargetValue(object value, Type sourcePropertyType) => value;

		internal BindingMode GetRealizedMode(BindableProperty property) => Mode != BindingMode.Default ? Mode : property.DefaultBindingMode;

		internal virtual void Unapply(bool fromBindingContextChanged = false)
		{
			IsApplied = false;
		}
	}

	public sealed class Binding : BindingBase
	{
		public const string SelfPath = ".";

		public static readonly object DoNothing = new object();

		IValueConverter _converter;
		object _converterParameter;
		string _path;
		object _source;
		BindingExpression _expression;

		public Binding()
		{
		}

		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			if (string.IsNullOrWhiteSpace(path))
				throw new ArgumentException("path can not be an empty string", nameof(path));
			Path = path;
			Converter = converter;
			ConverterParameter = converterParameter;
			Mode = mode;
			StringFormat = stringFormat;
			Source = source;
		}

		public IValueConverter Converter
		{
			get => _converter;
			set { ThrowIfApplied(); _converter = value; }
		}

		public object ConverterParameter
		{
			get => _converterParameter;
			set { ThrowIfApplied(); _converterParameter = value; }
		}

		public string Path
		{
			get => _path;
			set
			{
				ThrowIfApplied();
				_path = value;
				_expression = null;
			}
		}

		public object Source
		{
			get => _source;
			set { ThrowIfApplied(); _source = value; }
		}

		public string UpdateSourceEventName { get; set; }

		internal object Context { get; set; }

		internal override void Apply(bool fromTarget)
		{
			base.Apply(fromTarget);
			(_expression ??= new BindingExpression(this, SelfPath)).Apply(fromTarget);
		}

		internal override void Apply(object context, BindableObject bindObj, BindableProperty targetProperty, bool fromBindingContextChanged = false)
		{
			object src = _source;
			bool isApplied = IsApplied;
			base.Apply(src ?? context, bindObj, targetProperty, fromBindingContextChanged);
			if (src != null && isApplied && fromBindingContextChanged)
				return;
			// The path is always resolved from an explicit Source, an inherited Context or the
			// given binding context, in that order; a RelativeBindingSource is not looked up here,
			// whereas Xamarin.Forms resolves a relative source to an ancestor or to the target
			// itself before applying the path.
			object bindingContext = src ?? Context ?? context;
			(_expression ??= new BindingExpression(this, Path ?? SelfPath)).Apply(bindingContext, bindObj, targetProperty);
		}

		internal override BindingBase Clone() => new Binding
		{
			Path = Path,
			Converter = Converter,
			ConverterParameter = ConverterParameter,
			Mode = Mode,
			StringFormat = StringFormat,
			Source = Source,
			UpdateSourceEventName = UpdateSourceEventName,
			TargetNullValue = TargetNullValue,
			FallbackValue = FallbackValue
		};

		internal override object GetSourceValue(object value, Type targetPropertyType)
		{
			if (Converter != null)
				value = Converter.Convert(value, targetPropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
			return base.GetSourceValue(value, targetPropertyType);
		}

		internal override object GetTargetValue(object value, Type sourcePropertyType)
		{
			if (Converter != null)
				value = Converter.ConvertBack(value, sourcePropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
			return base.GetTargetValue(value, sourcePropertyType);
		}

		internal override void Unapply(bool fromBindingContextChanged = false)
		{
			if (Source != null && fromBindingContextChanged && IsApplied)
				return;
			base.Unapply(fromBindingContextChanged);
			_expression?.Unapply();
		}
	}

	sealed class BindingExpression
	{
		sealed class Part
		{
			public string Content;
			public bool IsSelf;
			public bool IsIndexer;
			public string IndexerName = "Item";
			public INotifyPropertyChanged Subscribed;
			public PropertyChangedEventHandler Handler;
		}

		readonly BindingBase _binding;
		readonly List<Part> _parts = new List<Part>();
		WeakReference<BindableObject> _targetRef;
		BindableProperty _targetProperty;
		object _source;

		public BindingExpression(BindingBase binding, string path)
		{
			_binding = binding;
			ParsePath((path ?? string.Empty).Trim());
		}

		public void Apply(bool fromTarget)
		{
			if (_targetRef != null && _targetRef.TryGetTarget(out BindableObject target))
				ApplyCore(_source, target, _targetProperty, fromTarget);
		}

		public void Apply(object sourceObject, BindableObject target, BindableProperty property)
		{
			_targetProperty = property;
			if (_targetRef != null && _targetRef.TryGetTarget(out BindableObject prevTarget) && !ReferenceEquals(prevTarget, target))
				throw new InvalidOperationException("Binding instances can not be reused");
			_targetRef = new WeakReference<BindableObject>(target);
			_source = sourceObject;
			ApplyCore(sourceObject, target, property, false);
		}

		public void Unapply()
		{
			foreach (Part part in _parts)
				Unsubscribe(part);
		}

		void ApplyCore(object sourceObject, BindableObject target, BindableProperty property, bool fromTarget)
		{
			BindingMode mode = _binding.GetRealizedMode(property);
			if ((mode == BindingMode.OneWay || mode == BindingMode.OneTime) && fromTarget)
				return;
			bool needsGetter = (mode == BindingMode.TwoWay && !fromTarget) || mode == BindingMode.OneWay || mode == BindingMode.OneTime;
			bool needsSetter = !needsGetter && ((mode == BindingMode.TwoWay && fromTarget) || mode == BindingMode.OneWayToSource);

			object current = sourceObject;
			bool resolved = true;
			Part part = null;
			for (int i = 0; i < _parts.Count; i++)
			{
				part = _parts[i];
				if (i < _parts.Count - 1)
				{
					if (!part.IsSelf)
					{
						if (current == null || !TryGetValue(part, current, out current))
						{
							resolved = false;
							current = null;
						}
					}
					Part next = _parts[i + 1];
					if ((mode == BindingMode.OneWay || mode == BindingMode.TwoWay) && current is INotifyPropertyChanged inpc)
						Subscribe(next, inpc);
					else
						Unsubscribe(next);
				}
			}

			if (needsGetter)
			{
				object value;
				if (part.IsSelf && resolved)
					value = _binding.GetSourceValue(current, property.ReturnType);
				else if (resolved && current != null && TryGetValue(part, current, out value))
					value = _binding.GetSourceValue(value, property.ReturnType);
				else
					value = _binding.FallbackValue ?? property.GetDefaultValue(target);
				if (ReferenceEquals(value, Binding.DoNothing))
					return;
				if (!TryConvert(ref value, property, property.ReturnType, true))
				{
					Log.Warning("Binding", $"{value} can not be converted to type '{property.ReturnType}'");
					return;
				}
				target.SetValueCore(property, value, SetValueFlags.ClearDynamicResource, BindableObject.SetValuePrivateFlags.Default | BindableObject.SetValuePrivateFlags.Converted);
			}
			else if (needsSetter && resolved && current != null && !part.IsSelf)
			{
				PropertyInfo info = FindProperty(current.GetType(), part);
				if (info == null || !info.CanWrite)
					return;
				object value = _binding.GetTargetValue(target.GetValue(property), info.PropertyType);
				if (ReferenceEquals(value, Binding.DoNothing))
					return;
				if (!TryConvert(ref value, property, info.PropertyType, false))
				{
					Log.Warning("Binding", $"{value} can not be converted to type '{info.PropertyType}'");
					return;
				}
				if (part.IsIndexer)
				{
					object[] index = ConvertIndex(info, part.Content);
					if (index != null)
						info.SetValue(current, value, index);
				}
				else
				{
					info.SetValue(current, value);
				}
			}
		}

		void Subscribe(Part part, INotifyPropertyChanged source)
		{
			if (ReferenceEquals(part.Subscribed, source))
				return;
			Unsubscribe(part);
			part.Handler ??= (sender, e) => OnPartChanged(part, e.PropertyName);
			part.Subscribed = source;
			source.PropertyChanged += part.Handler;
		}

		static void Unsubscribe(Part part)
		{
			if (part.Subscribed != null)
				part.Subscribed.PropertyChanged -= part.Handler;
			part.Subscribed = null;
		}

		void OnPartChanged(Part part, string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				if (part.IsIndexer)
				{
					if (name != part.IndexerName && name != part.IndexerName + "[]" && name != part.IndexerName + "[" + part.Content + "]")
						return;
				}
				else if (name != part.Content)
				{
					return;
				}
			}
			if (_targetRef == null || !_targetRef.TryGetTarget(out BindableObject target))
			{
				Unapply();
				return;
			}
			BindingMode mode = _binding.GetRealizedMode(_targetProperty);
			if (mode == BindingMode.OneWay || mode == BindingMode.TwoWay)
				ApplyCore(_source, target, _targetProperty, false);
		}

		void ParsePath(string path)
		{
			_parts.Add(new Part { IsSelf = true });
			foreach (string segment in path.Split('.'))
			{
				string p = segment.Trim();
				if (p.Length == 0)
					continue;
				int bracket = p.IndexOf('[');
				if (bracket != 0)
				{
					string name = bracket > 0 ? p.Substring(0, bracket) : p;
					_parts.Add(new Part { Content = name });
					if (bracket < 0)
						continue;
					p = p.Substring(bracket);
				}
				while (p.StartsWith("[", StringComparison.Ordinal))
				{
					int end = p.IndexOf(']');
					if (end < 0)
						throw new FormatException("Indexer did not contain closing bracket");
					_parts.Add(new Part { Content = p.Substring(1, end - 1).Trim(), IsIndexer = true });
					p = p.Substring(end + 1);
				}
			}
		}

		static PropertyInfo FindProperty(Type type, Part part)
		{
			if (part.IsIndexer)
			{
				if (type.IsArray)
					return null;
				string name = type.GetCustomAttribute<DefaultMemberAttribute>(true)?.MemberName ?? "Item";
				part.IndexerName = name;
				PropertyInfo[] indexers = AllProperties(type).Where(p => p.Name == name && p.GetIndexParameters().Length == 1).ToArray();
				return indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(int) && int.TryParse(part.Content, out _))
					?? indexers.FirstOrDefault(p => p.GetIndexParameters()[0].ParameterType == typeof(string))
					?? indexers.FirstOrDefault();
			}
			return AllProperties(type).FirstOrDefault(p => p.Name == part.Content && p.GetIndexParameters().Length == 0);
		}

		static IEnumerable<PropertyInfo> AllProperties(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					yield return p;
			if (type.IsInterface)
				foreach (Type i in type.GetInterfaces())
					foreach (PropertyInfo p in i.GetProperties())
						yield return p;
		}

		static object[] ConvertIndex(PropertyInfo indexer, string content)
		{
			Type indexType = indexer.GetIndexParameters()[0].ParameterType;
			try
			{
				return new[] { indexType == typeof(string) ? content : indexType.IsEnum ? Enum.Parse(indexType, content) : Convert.ChangeType(content, indexType, CultureInfo.InvariantCulture) };
			}
			catch (Exception)
			{
				return null;
			}
		}

		static bool TryGetValue(Part part, object source, out object value)
		{
			value = null;
			if (part.IsIndexer && source is Array array)
			{
				if (!int.TryParse(part.Content, out int index) || index < 0 || index >= array.Length)
					return false;
				value = array.GetValue(index);
				return true;
			}
			PropertyInfo info = FindProperty(source.GetType(), part);
			if (info == null || !info.CanRead)
			{
				if (info == null)
					Log.Warning("Binding", $"'{part.Content}' property not found on '{source}'");
				return false;
			}
			if (part.IsIndexer)
			{
				object[] index = ConvertIndex(info, part.Content);
				if (index == null)
					return false;
				try
				{
					value = info.GetValue(source, index);
				}
				catch (TargetInvocationException e) when (e.InnerException is ArgumentOutOfRangeException || e.InnerException is KeyNotFoundException || e.InnerException is IndexOutOfRangeException)
				{
					return false;
				}
				return true;
			}
			value = info.GetValue(source);
			return true;
		}

		static readonly Type[] DecimalTypes = { typeof(float), typeof(decimal), typeof(double) };

		static bool TryConvert(ref object value, BindableProperty targetProperty, Type convertTo, bool toTarget)
		{
			if (value == null)
				return !convertTo.IsValueType || Nullable.GetUnderlyingType(convertTo) != null;
			try
			{
				if ((toTarget && targetProperty.TryConvert(ref value)) || (!toTarget && convertTo.IsInstanceOfType(value)))
					return true;
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is TargetInvocationException || e is InvalidOperationException)
			{
				return false;
			}

			object original = value;
			try
			{
				string stringValue = value as string ?? string.Empty;
				if (stringValue.EndsWith(".", StringComparison.Ordinal) && DecimalTypes.Contains(convertTo))
					return false;
				if (stringValue == "-0" && DecimalTypes.Contains(convertTo))
					return false;
				convertTo = Nullable.GetUnderlyingType(convertTo) ?? convertTo;
				if (convertTo.IsEnum && value is string s)
					value = Enum.Parse(convertTo, s);
				else
					value = Convert.ChangeType(value, convertTo, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is InvalidOperationException || e is OverflowException || e is ArgumentException)
			{
				value = original;
				return false;
			}
		}
	}
}
