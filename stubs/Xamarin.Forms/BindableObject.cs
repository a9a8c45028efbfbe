// Stands in for Xamarin.Forms: BindableObject (values, bindings, inherited binding context) and BindableObjectExtensions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	[Flags]
	public enum SetValueFlags
	{
		None = 0,
		ClearOneWayBindings = 1 << 0,
		ClearTwoWayBindings = 1 << 1,
		ClearDynamicResource = 1 << 2,
		RaiseOnEqual = 1 << 3
	}
}

namespace Xamarin.Forms
{
	public abstract class BindableObject : INotifyPropertyChanged
	{
		[Flags]
		internal enum SetValuePrivateFlags
		{
			None = 0,
			CheckAccess = 1 << 0,
			Silent = 1 << 1,
			ManuallySet = 1 << 2,
			FromStyle = 1 << 3,
			Converted = 1 << 4,
			Default = CheckAccess
		}

		[Flags]
		enum ContextAttributes
		{
			IsManuallySet = 1 << 0,
			IsBeingSet = 1 << 1,
			IsDynamicResource = 1 << 2,
			IsSetFromStyle = 1 << 3,
			IsDefaultValue = 1 << 4,
			IsDefaultValueCreated = 1 << 5
		}

		sealed class Context
		{
			public ContextAttributes Attributes;
			public BindingBase Binding;
			public BindableProperty Property;
			public object Value;
			public string DynamicResourceKey;
			public Queue<(object value, SetValueFlags attributes, SetValuePrivateFlags privateAttributes)> DelayedSetters;
		}

		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), default(object),
			BindingMode.OneWay, null, BindingContextPropertyChanged, null, null, BindingContextPropertyBindingChanging);

		readonly Dictionary<BindableProperty, Context> _properties = new Dictionary<BindableProperty, Context>(4);
		bool _applying;
		object _inheritedContext;

		public object BindingContext
		{
			get => _inheritedContext ?? GetValue(BindingContextProperty);
			set => SetValue(BindingContextProperty, value);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangingEventHandler PropertyChanging;

		public event EventHandler BindingContextChanged;

		public void ClearValue(BindableProperty property) => ClearValue(property, false, true);

		public void ClearValue(BindablePropertyKey propertyKey)
		{
			if (propertyKey == null)
				throw new ArgumentNullException(nameof(propertyKey));
			ClearValue(propertyKey.BindableProperty, false, false);
		}

		public object GetValue(BindableProperty property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			Context context = property.DefaultValueCreator != null ? GetOrCreateContext(property) : GetContext(property);
			return context == null ? property.DefaultValue : context.Value;
		}

		public bool IsSet(BindableProperty targetProperty)
		{
			Context context = GetContext(targetProperty ?? throw new ArgumentNullException(nameof(targetProperty)));
			if (context == null)
				return false;
			if ((context.Attributes & ContextAttributes.IsDefaultValueCreated) != 0)
				return true;
			return (context.Attributes & ContextAttributes.IsDefaultValue) == 0;
		}

		public void RemoveBinding(BindableProperty property)
		{
			Context context = GetContext(property ?? throw new ArgumentNullException(nameof(property)));
			if (context?.Binding != null)
				RemoveBinding(property, context);
		}

		public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty, binding, false);

		public void SetValue(BindableProperty property, object value) => SetValue(property, value, false, true);

		public void SetValue(BindablePropertyKey propertyKey, object value)
		{
			if (propertyKey == null)
				throw new ArgumentNullException(nameof(propertyKey));
			SetValue(propertyKey.BindableProperty, value, false, false);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetValueCore(BindableProperty property, object value, SetValueFlags attributes = SetValueFlags.None) =>
			SetValueCore(property, value, attributes, SetValuePrivateFlags.Default);

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			Context bpContext = bindable.GetContext(BindingContextProperty);
			if (bpContext != null && (bpContext.Attributes & ContextAttributes.IsManuallySet) != 0)
				return;

			object oldContext = bindable._inheritedContext;
			if (ReferenceEquals(oldContext, value))
				return;

			if (bpContext != null && oldContext == null)
				oldContext = bpContext.Value;

			if (bpContext?.Binding is Binding binding)
			{
				binding.Context = value;
				bindable._inheritedContext = null;
			}
			else
			{
				bindable._inheritedContext = value;
			}

			bindable.ApplyBindings(false, true);
			bindable.OnBindingContextChanged();
		}

		protected void ApplyBindings() => ApplyBindings(false, false);

		protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

		protected void UnapplyBindings()
		{
			foreach (Context context in _properties.Values.ToArray())
				context.Binding?.Unapply();
		}

		internal void ApplyBindings(bool skipBindingContext, bool fromBindingContextChanged)
		{
			foreach (Context context in _properties.Values.ToArray())
			{
				BindingBase binding = context.Binding;
				if (binding == null || (skipBindingContext && ReferenceEquals(context.Property, BindingContextProperty)))
					continue;
				binding.Unapply(fromBindingContextChanged);
				binding.Apply(BindingContext, this, context.Property, fromBindingContextChanged);
			}
		}

		internal BindingBase GetBinding(BindableProperty property) => GetContext(property)?.Binding;

		internal void SetBinding(BindableProperty targetProperty, BindingBase binding, bool fromStyle)
		{
			if (targetProperty == null)
				throw new ArgumentNullException(nameof(targetProperty));
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));
			if (fromStyle && !CanBeSetFromStyle(targetProperty))
				return;

			Context context = GetOrCreateContext(targetProperty);
			if (fromStyle)
				context.Attributes |= ContextAttributes.IsSetFromStyle;
			else
				context.Attributes &= ~ContextAttributes.IsSetFromStyle;

			context.Binding?.Unapply();
			BindingBase oldBinding = context.Binding;
			context.Binding = binding;
			targetProperty.BindingChanging?.Invoke(this, oldBinding, binding);
			binding.Apply(BindingContext, this, targetProperty);
		}

		internal void SetValue(BindableProperty property, object value, bool fromStyle) => SetValue(property, value, fromStyle, true);

		void SetValue(BindableProperty property, object value, bool fromStyle, bool checkAccess)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (checkAccess && property.IsReadOnly)
			{
				Log.Warning("SetValue", $"Can not set the BindableProperty \"{property.PropertyName}\" because it is readonly.");
				return;
			}
			if (fromStyle && !CanBeSetFromStyle(property))
				return;
			SetValueCore(property, value, SetValueFlags.ClearOneWayBindings | SetValueFlags.ClearDynamicResource,
				(fromStyle ? SetValuePrivateFlags.FromStyle : SetValuePrivateFlags.ManuallySet) | (checkAccess ? SetValuePrivateFlags.CheckAccess : 0));
		}

		internal void SetValueCore(BindableProperty property, object value, SetValueFlags attributes, SetValuePrivateFlags privateAttributes)
		{
			bool checkAccess = (privateAttributes & SetValuePrivateFlags.CheckAccess) != 0;
			bool manuallySet = (privateAttributes & SetValuePrivateFlags.ManuallySet) != 0;
			bool silent = (privateAttributes & SetValuePrivateFlags.Silent) != 0;
			bool fromStyle = (privateAttributes & SetValuePrivateFlags.FromStyle) != 0;
			bool converted = (privateAttributes & SetValuePrivateFlags.Converted) != 0;

			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (checkAccess && property.IsReadOnly)
				return;
			if (!converted && !property.TryConvert(ref value))
			{
				Log.Warning("SetValue", $"Can not convert {value} to type '{property.ReturnType}'");
				return;
			}
			if (property.ValidateValue != null && !property.ValidateValue(this, value))
				throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
			if (property.CoerceValue != null)
				value = property.CoerceValue(this, value);

			Context context = GetOrCreateContext(property);
			if (manuallySet)
			{
				context.Attributes |= ContextAttributes.IsManuallySet;
				context.Attributes &= ~ContextAttributes.IsSetFromStyle;
			}
			else
			{
				context.Attributes &= ~ContextAttributes.IsManuallySet;
			}
			if (fromStyle)
				context.Attributes |= ContextAttributes.IsSetFromStyle;

			bool currentlyApplying = _applying;
			if ((context.Attributes & ContextAttributes.IsBeingSet) != 0)
			{
				(context.DelayedSetters ??= new Queue<(object, SetValueFlags, SetValuePrivateFlags)>()).Enqueue((value, attributes, privateAttributes));
				return;
			}

			context.Attributes |= ContextAttributes.IsBeingSet;
			try
			{
				SetValueActual(property, context, value, currentlyApplying, attributes, silent);
				while (context.DelayedSetters != null && context.DelayedSetters.Count > 0)
				{
					var delayed = context.DelayedSetters.Dequeue();
					// In this stub, a queued value runs with the applying flag that the outer call
					// read, and it keeps its own silent flag. Xamarin.Forms stores the flag that
					// each queued call read when it was queued. It also applies every queued value
					// with change notifications, even if that call was silent.
					SetValueActual(property, context, delayed.value, currentlyApplying, delayed.attributes, (delayed.privateAttributes & SetValuePrivateFlags.Silent) != 0);
				}
			}
			finally
			{
				// In this stub, the being-set mark is cleared even when a setter throws.
				// Xamarin.Forms clears it only after a normal return, so after a throw it keeps
				// queueing later sets of that property.
				context.Attributes &= ~ContextAttributes.IsBeingSet;
			}
		}

		void SetValueActual(BindableProperty property, Context context, object value, bool currentlyApplying, SetValueFlags attributes, bool silent)
		{
			object original = context.Value;
			bool raiseOnEqual = (attributes & SetValueFlags.RaiseOnEqual) != 0;
			bool same = ReferenceEquals(property, BindingContextProperty) ? ReferenceEquals(value, original) : Equals(value, original);
			if (!silent && (!same || raiseOnEqual))
			{
				property.PropertyChanging?.Invoke(this, original, value);
				OnPropertyChanging(property.PropertyName);
			}
			if (!same || raiseOnEqual)
				context.Value = value;

			context.Attributes &= ~(ContextAttributes.IsDefaultValue | ContextAttributes.IsDefaultValueCreated);

			if ((context.Attributes & ContextAttributes.IsDynamicResource) != 0 && (attributes & SetValueFlags.ClearDynamicResource) != 0)
				RemoveDynamicResource(property);

			BindingBase binding = context.Binding;
			if (binding != null)
			{
				BindingMode mode = binding.GetRealizedMode(property);
				if (((attributes & SetValueFlags.ClearOneWayBindings) != 0 && mode == BindingMode.OneWay) ||
					((attributes & SetValueFlags.ClearTwoWayBindings) != 0 && mode == BindingMode.TwoWay))
				{
					RemoveBinding(property, context);
					binding = null;
				}
			}

			if (!silent && (!same || raiseOnEqual))
			{
				if (binding != null && !currentlyApplying)
				{
					_applying = true;
					try
					{
						binding.Apply(true);
					}
					finally
					{
						_applying = false;
					}
				}
				OnPropertyChanged(property.PropertyName);
				property.PropertyChanged?.Invoke(this, original, value);
			}
		}

		void ClearValue(BindableProperty property, bool fromStyle, bool checkAccess)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (checkAccess && property.IsReadOnly)
				throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");

			Context context = GetContext(property);
			if (context == null || (fromStyle && !CanBeSetFromStyle(property)))
				return;

			object original = context.Value;
			object newValue = property.GetDefaultValue(this);
			bool same = Equals(original, newValue);
			if (!same)
			{
				property.PropertyChanging?.Invoke(this, original, newValue);
				OnPropertyChanging(property.PropertyName);
			}
			context.Attributes &= ~(ContextAttributes.IsManuallySet | ContextAttributes.IsSetFromStyle);
			context.Value = newValue;
			context.Attributes |= property.DefaultValueCreator == null ? ContextAttributes.IsDefaultValue : ContextAttributes.IsDefaultValueCreated;
			if (!same)
			{
				OnPropertyChanged(property.PropertyName);
				property.PropertyChanged?.Invoke(this, original, newValue);
			}
		}

		internal void ClearValueFromStyle(BindableProperty property)
		{
			Context context = GetContext(property);
			if (context == null || (context.Attributes & ContextAttributes.IsSetFromStyle) == 0)
				return;
			if (context.Binding != null)
				RemoveBinding(property, context);
			ClearValue(property, true, false);
		}

		internal bool CanBeSetFromStyle(BindableProperty property)
		{
			Context context = GetContext(property);
			if (context == null)
				return true;
			return (context.Attributes & (ContextAttributes.IsSetFromStyle | ContextAttributes.IsDefaultValue | ContextAttributes.IsDefaultValueCreated)) != 0;
		}

		internal static bool DynamicResourcesUsed;

		internal void SetDynamicResourceKey(BindableProperty property, string key)
		{
			DynamicResourcesUsed = true;
			Context context = GetOrCreateContext(property);
			context.Attributes |= ContextAttributes.IsDynamicResource;
			context.DynamicResourceKey = key;
		}

		internal IEnumerable<(BindableProperty property, string key)> DynamicResources =>
			_properties.Values.Where(c => (c.Attributes & ContextAttributes.IsDynamicResource) != 0).Select(c => (c.Property, c.DynamicResourceKey)).ToArray();

		internal void RemoveDynamicResource(BindableProperty property)
		{
			Context context = GetContext(property);
			if (context != null)
			{
				context.Attributes &= ~ContextAttributes.IsDynamicResource;
				context.DynamicResourceKey = null;
			}
		}

		static void BindingContextPropertyBindingChanging(BindableObject bindable, BindingBase oldBindingBase, BindingBase newBindingBase)
		{
			object context = bindable._inheritedContext;
			var oldBinding = oldBindingBase as Binding;
			var newBinding = newBindingBase as Binding;
			if (context == null && oldBinding != null)
				context = oldBinding.Context;
			if (context != null && newBinding != null)
				newBinding.Context = context;
		}

		static void BindingContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			bindable._inheritedContext = null;
			bindable.ApplyBindings(true, true);
			bindable.OnBindingContextChanged();
		}

		Context GetContext(BindableProperty property) => _properties.TryGetValue(property, out Context result) ? result : null;

		Context GetOrCreateContext(BindableProperty property)
		{
			Context context = GetContext(property);
			if (context == null)
			{
				context = new Context { Property = property, Value = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue };
				context.Attributes = property.DefaultValueCreator == null ? ContextAttributes.IsDefaultValue : ContextAttributes.IsDefaultValueCreated;
				_properties.Add(property, context);
			}
			return context;
		}

		void RemoveBinding(BindableProperty property, Context context)
		{
			context.Binding.Unapply();
			property.BindingChanging?.Invoke(this, context.Binding, null);
			context.Binding = null;
		}
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
		{
			if (self == null)
				throw new ArgumentNullException(nameof(self));
			if (targetProperty == null)
				throw new ArgumentNullException(nameof(targetProperty));
			self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
		}

		public static T GetPropertyIfSet<T>(this BindableObject bindableObject, BindableProperty bindableProperty, T returnIfNotSet)
		{
			if (bindableObject == null)
				return returnIfNotSet;
			return bindableObject.IsSet(bindableProperty) ? (T)bindableObject.GetValue(bindableProperty) : returnIfNotSet;
		}
	}
}
