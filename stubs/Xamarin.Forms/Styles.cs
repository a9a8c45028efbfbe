// Stands in for Xamarin.Forms: ResourceDictionary, Style, Setter and the VisualStateManager with its groups and states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
	public class ResourceDictionary : IDictionary<string, object>
	{
		internal static bool HasImplicitStyles;

		readonly Dictionary<string, object> _innerDictionary = new Dictionary<string, object>();
		ObservableCollection<ResourceDictionary> _mergedDictionaries;

		/// <summary>
		/// Source only stores the Uri here and loads nothing. Xamarin.Forms fills the dictionary
		/// from the resource that the Uri names.
		/// </summary>
		public Uri Source { get; set; }

		public ICollection<ResourceDictionary> MergedDictionaries => _mergedDictionaries ??= new ObservableCollection<ResourceDictionary>();

		public int Count => _innerDictionary.Count;

		bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

		public ICollection<string> Keys => _innerDictionary.Keys;

		public ICollection<object> Values => _innerDictionary.Values;

		public object this[string index]
		{
			get
			{
				if (TryGetValue(index, out object value))
					return value;
				throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
			}
			set => _innerDictionary[index] = value;
		}

		/// <summary>
		/// Neither Add nor the indexer setter raises any change notification here. Xamarin.Forms
		/// notifies listeners so that dynamic resources using the key update.
		/// </summary>
		public void Add(string key, object value)
		{
			if (ContainsKey(key))
				throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
			_innerDictionary.Add(key, value);
		}

		public void Add(Style style)
		{
			if (string.IsNullOrEmpty(style.Class))
			{
				HasImplicitStyles = true;
				Add(style.TargetType.FullName, style);
			}
			else
			{
				// A style with a Class is stored alone under its prefixed key, so a second style
				// with the same Class throws from Add. Xamarin.Forms keeps a list of styles per
				// class key and appends to it.
				Add(Style.StyleClassPrefix + style.Class, style);
			}
		}

		public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

		public void Clear() => _innerDictionary.Clear();

		public bool ContainsKey(string key) => _innerDictionary.ContainsKey(key);

		public bool Remove(string key) => _innerDictionary.Remove(key);

		public bool TryGetValue(string key, out object value)
		{
			if (_innerDictionary.TryGetValue(key, out value))
				return true;
			if (_mergedDictionaries != null)
				for (int i = _mergedDictionaries.Count - 1; i >= 0; i--)
					if (_mergedDictionaries[i].TryGetValue(key, out value))
						return true;
			value = null;
			return false;
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _innerDictionary.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_innerDictionary).Contains(item);

		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_innerDictionary).CopyTo(array, arrayIndex);

		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_innerDictionary).Remove(item);
	}

	[ContentProperty(nameof(Setters))]
	public sealed class Style
	{
		internal const string StyleClassPrefix = "Xamarin.Forms.StyleClass.";

		readonly ConditionalWeakTable<BindableObject, object> _targets = new ConditionalWeakTable<BindableObject, object>();
		IList<Behavior> _behaviors;

		public Style([Parameter("TargetType")] Type targetType)
		{
			TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
			Setters = new List<Setter>();
		}

		public bool ApplyToDerivedTypes { get; set; }

		public Style BasedOn { get; set; }

		/// <summary>
		/// BaseResourceKey, ApplyToDerivedTypes and CanCascade are never read by Apply or UnApply
		/// in this stub. Xamarin.Forms uses BaseResourceKey to look up BasedOn as a dynamic
		/// resource.
		/// </summary>
		public string BaseResourceKey { get; set; }

		public IList<Behavior> Behaviors => _behaviors ??= new AttachedCollection<Behavior>();

		public bool CanCascade { get; set; }

		public string Class { get; set; }

		public IList<Setter> Setters { get; }

		public Type TargetType { get; }

		internal void Apply(BindableObject bindable)
		{
			if (_targets.TryGetValue(bindable, out _))
				return;
			_targets.Add(bindable, null);
			BasedOn?.Apply(bindable);
			foreach (Setter setter in Setters)
				setter.Apply(bindable, true);
			if (_behaviors != null)
				foreach (Behavior behavior in _behaviors)
					((IAttachedObject)behavior).AttachTo(bindable);
		}

		internal void UnApply(BindableObject bindable)
		{
			if (!_targets.TryGetValue(bindable, out _))
				return;
			_targets.Remove(bindable);
			if (_behaviors != null)
				foreach (Behavior behavior in _behaviors)
					((IAttachedObject)behavior).DetachFrom(bindable);
			foreach (Setter setter in Setters)
				setter.UnApply(bindable, true);
			BasedOn?.UnApply(bindable);
		}
	}

	[ContentProperty(nameof(Value))]
	public sealed class Setter
	{
		readonly ConditionalWeakTable<BindableObject, object> _originalValues = new ConditionalWeakTable<BindableObject, object>();

		public string TargetName { get; set; }

		public BindableProperty Property { get; set; }

		public object Value { get; set; }

		internal void Apply(BindableObject target, bool fromStyle = false)
		{
			if (Property == null)
				return;
			BindableObject targetObject = target;
			if (TargetName != null && target is Element element)
				targetObject = ((INameScope)element).FindByName(TargetName) as BindableObject ?? throw new ArgumentNullException(nameof(targetObject));

			if (!fromStyle)
			{
				_originalValues.Remove(targetObject);
				_originalValues.Add(targetObject, targetObject.GetValue(Property));
			}
			object value = Value;
			if (value is BindingBase binding)
			{
				targetObject.SetBinding(Property, binding.Clone(), fromStyle);
				return;
			}
			if (value is VisualStateGroupList groups)
				value = groups.Clone();
			else if (value is string text && Property.ReturnType != typeof(string) && Property.ReturnType != typeof(object))
				value = ConvertText(text, Property.ReturnType);
			targetObject.SetValue(Property, value, fromStyle);
		}

		internal void UnApply(BindableObject target, bool fromStyle = false)
		{
			if (Property == null)
				return;
			BindableObject targetObject = target;
			if (TargetName != null && target is Element element)
				targetObject = ((INameScope)element).FindByName(TargetName) as BindableObject;
			if (targetObject == null)
				return;
			if (fromStyle)
			{
				targetObject.ClearValueFromStyle(Property);
				return;
			}
			if (Value is BindingBase)
			{
				targetObject.RemoveBinding(Property);
			}
			else if (!Equals(targetObject.GetValue(Property), Value is string text && Property.ReturnType != typeof(string) ? ConvertText(text, Property.ReturnType) : Value))
			{
				_originalValues.Remove(targetObject);
				return;
			}
			if (_originalValues.TryGetValue(targetObject, out object original))
			{
				targetObject.SetValue(Property, original);
				_originalValues.Remove(targetObject);
			}
			else
			{
				targetObject.ClearValue(Property);
			}
		}

		static object ConvertText(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			TypeConverter converter = TypeConversion.GetConverter(type);
			if (converter != null)
				return converter.ConvertFromInvariantString(text);
			if (type.IsEnum)
				return Enum.Parse(type, text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}

	public static class VisualStateManager
	{
		public class CommonStates
		{
			public const string Normal = "Normal";
			public const string Disabled = "Disabled";
			public const string Focused = "Focused";
			public const string Selected = "Selected";
		}

		public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualElement),
			defaultValue: null, propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (oldValue is VisualStateGroupList oldGroups)
					foreach (VisualStateGroup group in oldGroups)
						if (group.CurrentState != null)
							foreach (Setter setter in group.CurrentState.Setters)
								setter.UnApply(bindable);
				((VisualElement)bindable).ChangeVisualState();
			},
			defaultValueCreator: bindable => new VisualStateGroupList());

		public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement) => (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);

		public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value) => visualElement.SetValue(VisualStateGroupsProperty, value);

		public static bool GoToState(VisualElement visualElement, string name)
		{
			if (!visualElement.IsSet(VisualStateGroupsProperty))
				return false;
			foreach (VisualStateGroup group in (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty))
			{
				VisualState target = group.GetState(name);
				if (target == null)
					continue;
				if (ReferenceEquals(group.CurrentState, target))
					return true;
				if (group.CurrentState != null)
					foreach (Setter setter in group.CurrentState.Setters)
						setter.UnApply(visualElement);
				group.CurrentState = target;
				foreach (Setter setter in target.Setters)
					setter.Apply(visualElement);
				return true;
			}
			return false;
		}

		public static bool HasVisualStateGroups(this VisualElement element) => element.IsSet(VisualStateGroupsProperty);
	}

	public class VisualStateGroupList : IList<VisualStateGroup>
	{
		readonly List<VisualStateGroup> _groups = new List<VisualStateGroup>();

		public IEnumerator<VisualStateGroup> GetEnumerator() => _groups.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Add and Insert reject only null here. Xamarin.Forms also throws
		/// InvalidOperationException when group names repeat, or when state names repeat across the
		/// groups.
		/// </summary>
		public void Add(VisualStateGroup item) => _groups.Add(item ?? throw new ArgumentNullException(nameof(item)));

		public void Clear() => _groups.Clear();

		public bool Contains(VisualStateGroup item) => _groups.Contains(item);

		public void CopyTo(VisualStateGroup[] array, int arrayIndex) => _groups.CopyTo(array, arrayIndex);

		public bool Remove(VisualStateGroup item) => _groups.Remove(item);

		public int Count => _groups.Count;

		public bool IsReadOnly => false;

		public int IndexOf(VisualStateGroup item) => _groups.IndexOf(item);

		public void Insert(int index, VisualStateGroup item) => _groups.Insert(index, item ?? throw new ArgumentNullException(nameof(item)));

		public void RemoveAt(int index) => _groups.RemoveAt(index);

		public VisualStateGroup this[int index]
		{
			get => _groups[index];
			set => _groups[index] = value;
		}

		internal VisualStateGroupList Clone()
		{
			var clone = new VisualStateGroupList();
			foreach (VisualStateGroup group in _groups)
				clone.Add(group.Clone());
			return clone;
		}
	}

	[RuntimeNameProperty(nameof(Name))]
	[ContentProperty(nameof(States))]
	public sealed class VisualStateGroup
	{
		public VisualStateGroup()
		{
			States = new List<VisualState>();
		}

		public Type TargetType { get; set; }

		public string Name { get; set; }

		public IList<VisualState> States { get; }

		public VisualState CurrentState { get; internal set; }

		internal VisualState GetState(string name) => States.FirstOrDefault(state => string.CompareOrdinal(state.Name, name) == 0);

		internal VisualStateGroup Clone()
		{
			var clone = new VisualStateGroup { TargetType = TargetType, Name = Name };
			foreach (VisualState state in States)
				clone.States.Add(state.Clone());
			return clone;
		}
	}

	[RuntimeNameProperty(nameof(Name))]
	[ContentProperty(nameof(Setters))]
	public sealed class VisualState
	{
		public VisualState()
		{
			Setters = new List<Setter>();
		}

		public string Name { get; set; }

		public IList<Setter> Setters { get; }

		public Type TargetType { get; set; }

		internal VisualState Clone()
		{
			var clone = new VisualState { Name = Name, TargetType = TargetType };
			foreach (Setter setter in Setters)
				clone.Setters.Add(setter);
			return clone;
		}
	}
}
