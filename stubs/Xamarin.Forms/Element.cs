// Stands in for Xamarin.Forms: Element (the logical tree, names, resources, effects), NameScope and Log.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	public interface INameScope
	{
		object FindByName(string name);

		void RegisterName(string name, object scopedElement);

		void UnregisterName(string name);
	}

	public class NameScope : INameScope
	{
		public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), default(INameScope));

		readonly Dictionary<string, object> _names = new Dictionary<string, object>();

		object INameScope.FindByName(string name) => _names.TryGetValue(name, out object element) ? element : null;

		void INameScope.RegisterName(string name, object scopedElement)
		{
			if (_names.ContainsKey(name))
				throw new ArgumentException($"An element with the key '{name}' already exists in NameScope", nameof(name));
			_names[name] = scopedElement;
		}

		void INameScope.UnregisterName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			if (name == "")
				throw new ArgumentException("name was provided as empty string.", nameof(name));
			_names.Remove(name);
		}

		public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

		public static void SetNameScope(BindableObject bindable, INameScope value)
		{
			if (bindable.GetValue(NameScopeProperty) == null)
				bindable.SetValue(NameScopeProperty, value);
		}
	}

	public static class Log
	{
		public static event Action<string, string> Listeners;

		public static void Warning(string category, string message)
		{
			Listeners?.Invoke(category, message);
			Debug.WriteLine($"[{category}] {message}");
		}
	}

	public interface IDynamicResourceHandler
	{
		void SetDynamicResource(BindableProperty property, string key);
	}
}

namespace Xamarin.Forms
{
	public static class NameScopeExtensions
	{
		public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
	}

	public interface IResourcesProvider
	{
		bool IsResourcesCreated { get; }

		ResourceDictionary Resources { get; set; }
	}

	public interface IEffectControlProvider
	{
		void RegisterEffect(Effect effect);
	}

	public class ElementEventArgs : EventArgs
	{
		public ElementEventArgs(Element element) => Element = element ?? throw new ArgumentNullException(nameof(element));

		public Element Element { get; }
	}

	public abstract class Element : BindableObject, INameScope, IDynamicResourceHandler
	{
		public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

		public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

		static readonly ReadOnlyCollection<Element> EmptyChildren = new ReadOnlyCollection<Element>(new Element[0]);

		readonly List<Element> _logicalChildren = new List<Element>();
		ReadOnlyCollection<Element> _logicalChildrenView;
		Element _parentOverride;
		Element _realParent;
		ObservableCollection<Effect> _effects;
		IEffectControlProvider _effectControlProvider;
		Guid? _id;
		string _styleId;

		public string AutomationId
		{
			get => (string)GetValue(AutomationIdProperty);
			set
			{
				if (AutomationId != null)
					throw new InvalidOperationException("AutomationId may only be set one time.");
				SetValue(AutomationIdProperty, value);
			}
		}

		public string ClassId
		{
			get => (string)GetValue(ClassIdProperty);
			set => SetValue(ClassIdProperty, value);
		}

		public IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new ObservableCollection<Effect>();
					_effects.CollectionChanged += EffectsOnCollectionChanged;
				}
				return _effects;
			}
		}

		public Guid Id
		{
			get
			{
				if (!_id.HasValue)
					_id = Guid.NewGuid();
				return _id.Value;
			}
		}

		public string StyleId
		{
			get => _styleId;
			set
			{
				if (_styleId == value)
					return;
				OnPropertyChanging();
				_styleId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>The logical children (page content, layout children, cell views...). A host walks the tree through these; <see cref="Descendants"/> does it recursively.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ReadOnlyCollection<Element> LogicalChildren => _logicalChildren.Count == 0 ? EmptyChildren : _logicalChildrenView ??= _logicalChildren.AsReadOnly();

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Element RealParent => _realParent;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public IEffectControlProvider EffectControlProvider
		{
			get => _effectControlProvider;
			set
			{
				if (_effectControlProvider == value)
					return;
				if (_effectControlProvider != null && _effects != null)
					foreach (Effect effect in _effects)
						effect?.SendDetached();
				_effectControlProvider = value;
				if (value != null && _effects != null)
					foreach (Effect effect in _effects)
						if (effect != null)
							AttachEffect(effect);
			}
		}

		public Element Parent
		{
			get => _parentOverride ?? _realParent;
			set
			{
				if (_realParent == value)
					return;
				OnPropertyChanging();
				_realParent = value;
				if (_realParent != null && (ResourceDictionary.HasImplicitStyles || DynamicResourcesUsed))
					OnResourcesChanged();
				object context = value?.BindingContext;
				if (value != null)
					value.SetChildInheritedBindingContext(this, context);
				else
					SetInheritedBindingContext(this, null);
				OnParentSet();
				OnPropertyChanged();
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Element ParentView
		{
			get
			{
				Element parent = Parent;
				while (parent != null && !(parent is VisualElement))
					parent = parent.Parent;
				return parent;
			}
		}

		public event EventHandler<ElementEventArgs> ChildAdded;

		public event EventHandler<ElementEventArgs> ChildRemoved;

		public event EventHandler<ElementEventArgs> DescendantAdded;

		public event EventHandler<ElementEventArgs> DescendantRemoved;

		/// <summary>Every element below this one in the logical tree, depth first.</summary>
		public IEnumerable<Element> Descendants()
		{
			// Reversing before pushing makes the first child pop first, so children A (with its
			// child A1) and B come out as A, A1, B. Xamarin.Forms walks descendants breadth first,
			// which gives A, B, A1, so OnChildAdded and OnChildRemoved raise their descendant
			// events in a different order here.
			var queue = new Stack<Element>(LogicalChildren.Reverse());
			while (queue.Count > 0)
			{
				Element element = queue.Pop();
				yield return element;
				foreach (Element child in element.LogicalChildren.Reverse())
					queue.Push(child);
			}
		}

		public void RemoveDynamicResource(BindableProperty property) => base.RemoveDynamicResource(property);

		public void SetDynamicResource(BindableProperty property, string key)
		{
			SetDynamicResourceKey(property, key);
			if (TryGetResource(key, out object value))
				SetValueCore(property, value, SetValueFlags.None, SetValuePrivateFlags.Default);
		}

		void IDynamicResourceHandler.SetDynamicResource(BindableProperty property, string key) => SetDynamicResource(property, key);

		public object FindByName(string name)
		{
			INameScope scope = GetNameScope() ?? throw new InvalidOperationException("this element is not in a namescope");
			return scope.FindByName(name);
		}

		void INameScope.RegisterName(string name, object scopedElement)
		{
			INameScope scope = GetNameScope() ?? throw new InvalidOperationException("this element is not in a namescope");
			scope.RegisterName(name, scopedElement);
		}

		void INameScope.UnregisterName(string name) => GetNameScope()?.UnregisterName(name);

		protected override void OnBindingContextChanged()
		{
			foreach (Element child in LogicalChildren.ToArray())
				SetChildInheritedBindingContext(child, BindingContext);
			if (_effects != null)
				foreach (Effect effect in _effects)
					if (effect != null)
						SetInheritedBindingContext(effect, BindingContext);
			base.OnBindingContextChanged();
		}

		protected virtual void OnChildAdded(Element child)
		{
			child.Parent = this;
			child.ApplyBindings(false, true);
			ChildAdded?.Invoke(this, new ElementEventArgs(child));
			OnDescendantAdded(child);
			foreach (Element element in child.Descendants())
				OnDescendantAdded(element);
		}

		protected virtual void OnChildRemoved(Element child)
		{
			child.Parent = null;
			ChildRemoved?.Invoke(this, new ElementEventArgs(child));
			OnDescendantRemoved(child);
			foreach (Element element in child.Descendants())
				OnDescendantRemoved(element);
		}

		protected virtual void OnParentSet()
		{
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (_effects != null)
				foreach (Effect effect in _effects)
					effect?.SendOnElementPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void SetChildInheritedBindingContext(Element child, object context) => SetInheritedBindingContext(child, context);

		internal void AddLogicalChild(Element child, int index = -1)
		{
			if (child == null)
				return;
			if (index < 0 || index > _logicalChildren.Count)
				_logicalChildren.Add(child);
			else
				_logicalChildren.Insert(index, child);
			OnChildAdded(child);
		}

		internal void RemoveLogicalChild(Element child)
		{
			if (child != null && _logicalChildren.Remove(child))
				OnChildRemoved(child);
		}

		internal void MoveLogicalChild(Element child, int index)
		{
			if (_logicalChildren.Remove(child))
				_logicalChildren.Insert(Math.Min(index, _logicalChildren.Count), child);
		}

		internal void SetParentOverride(Element parent) => _parentOverride = parent;

		internal INameScope GetNameScope()
		{
			for (Element element = this; element != null; element = element.RealParent)
			{
				INameScope scope = NameScope.GetNameScope(element);
				if (scope != null)
					return scope;
			}
			return null;
		}

		internal bool TryGetResource(string key, out object value)
		{
			for (Element element = this; element != null; element = element.Parent)
			{
				if (element is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value))
					return true;
				if (element is Application)
				{
					value = null;
					return false;
				}
			}
			Application app = Application.Current;
			if (app != null && ((IResourcesProvider)app).IsResourcesCreated && app.Resources.TryGetValue(key, out value))
				return true;
			value = null;
			return false;
		}

		internal void OnResourcesChanged()
		{
			foreach (Element element in new[] { this }.Concat(Descendants()))
			{
				foreach ((BindableProperty property, string key) in element.DynamicResources)
					if (element.TryGetResource(key, out object value))
						element.SetValueCore(property, value, SetValueFlags.None, SetValuePrivateFlags.Default);
				if (ResourceDictionary.HasImplicitStyles && element is VisualElement ve)
					ve.ApplyImplicitStyle();
			}
		}

		void OnDescendantAdded(Element child)
		{
			DescendantAdded?.Invoke(this, new ElementEventArgs(child));
			RealParent?.OnDescendantAdded(child);
		}

		void OnDescendantRemoved(Element child)
		{
			DescendantRemoved?.Invoke(this, new ElementEventArgs(child));
			RealParent?.OnDescendantRemoved(child);
		}

		void EffectsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
				foreach (Effect effect in e.OldItems)
					effect?.SendDetached();
			if (e.NewItems != null)
				foreach (Effect effect in e.NewItems)
				{
					if (effect == null)
						continue;
					if (effect.Element != null && effect.Element != this)
						throw new InvalidOperationException("Cannot add an effect to multiple elements");
					SetInheritedBindingContext(effect, BindingContext);
					if (_effectControlProvider != null)
						AttachEffect(effect);
				}
		}

		/// <summary>
		/// This stub registers the effect object itself, a RoutingEffect included, and does not
		/// reject an effect that is already attached; Xamarin.Forms registers a RoutingEffect's
		/// Inner effect and throws when the effect is already attached.
		/// </summary>
		void AttachEffect(Effect effect)
		{
			effect.Element = this;
			_effectControlProvider.RegisterEffect(effect);
		}
	}
}
