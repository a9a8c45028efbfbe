// Stands in for Xamarin.Forms: Effect, RoutingEffect, PlatformEffect, the export attributes and the Registrar that maps views to
// renderers and effect names to effect types for the platform half.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	public abstract class Effect : BindableObject
	{
		internal Effect()
		{
		}

		public Element Element { get; internal set; }

		public bool IsAttached { get; private set; }

		public string ResolveId { get; internal set; }

		public static Effect Resolve(string name)
		{
			Effect result = null;
			if (Internals.Registrar.Effects.TryGetValue(name, out Type effectType))
				result = (Effect)Activator.CreateInstance(effectType);
			if (result == null)
				result = new NullEffect();
			result.ResolveId = name;
			return result;
		}

		protected abstract void OnAttached();

		protected abstract void OnDetached();

		internal virtual void ClearEffect()
		{
			if (IsAttached)
				SendDetached();
			Element = null;
		}

		internal virtual void SendAttached()
		{
			if (IsAttached)
				return;
			OnAttached();
			IsAttached = true;
		}

		internal virtual void SendDetached()
		{
			if (!IsAttached)
				return;
			OnDetached();
			IsAttached = false;
		}

		internal virtual void SendOnElementPropertyChanged(PropertyChangedEventArgs args)
		{
		}
	}

	internal class NullEffect : Effect
	{
		protected override void OnAttached()
		{
		}

		protected override void OnDetached()
		{
		}
	}

	public class RoutingEffect : Effect
	{
		protected RoutingEffect(string effectId) => Inner = Resolve(effectId);

		internal Effect Inner { get; }

		protected override void OnAttached()
		{
		}

		protected override void OnDetached()
		{
		}

		internal override void ClearEffect() => Inner.ClearEffect();

		/// <summary>
		/// Unlike Xamarin.Forms, whose RoutingEffect also runs its own base attach and detach, this
		/// stub only forwards to Inner, so IsAttached on the routing effect itself stays false.
		/// </summary>
		internal override void SendAttached()
		{
			Inner.Element = Element;
			Inner.SendAttached();
		}

		internal override void SendDetached() => Inner.SendDetached();

		internal override void SendOnElementPropertyChanged(PropertyChangedEventArgs args) => Inner.SendOnElementPropertyChanged(args);
	}

	public abstract class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
	{
		public TContainer Container { get; internal set; }

		public TControl Control { get; internal set; }

		protected virtual void OnElementPropertyChanged(PropertyChangedEventArgs args)
		{
		}

		internal override void SendOnElementPropertyChanged(PropertyChangedEventArgs args) => OnElementPropertyChanged(args);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetContainerAndControl(TContainer container, TControl control)
		{
			Container = container;
			Control = control;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class HandlerAttribute : Attribute
	{
		protected HandlerAttribute(Type handler, Type target, Type[] supportedVisuals = null)
		{
			SupportedVisuals = supportedVisuals ?? new[] { typeof(object) };
			TargetType = target;
			HandlerType = handler;
		}

		internal Type[] SupportedVisuals { get; private set; }

		internal Type HandlerType { get; private set; }

		internal Type TargetType { get; private set; }

		public virtual bool ShouldRegister() => true;
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class ExportEffectAttribute : Attribute
	{
		public ExportEffectAttribute(Type effectType, string uniqueName)
		{
			if (uniqueName.Contains("."))
				throw new ArgumentException("uniqueName must not contain a .");
			Type = effectType;
			Id = uniqueName;
		}

		internal string Id { get; }

		internal Type Type { get; }
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public class ResolutionGroupNameAttribute : Attribute
	{
		public ResolutionGroupNameAttribute(string name) => ShortName = name;

		internal string ShortName { get; }
	}
}

namespace Xamarin.Forms.Internals
{
	/// <summary>What the platform assemblies export: renderers (HandlerAttribute subclasses such as ExportRenderer), effects ("Group.Name")
	/// and [assembly: Dependency] services. The platform half calls RegisterAll from Forms.Init.</summary>
	public static class Registrar
	{
		static readonly Dictionary<Type, Type> s_handlers = new Dictionary<Type, Type>();

		public static Dictionary<string, Type> Effects { get; } = new Dictionary<string, Type>();

		public static IEnumerable<Assembly> ExtraAssemblies { get; set; }

		/// <summary>
		/// This stub keeps one handler per view type, with a later Register overwriting an earlier
		/// one, and never reads SupportedVisuals; Xamarin.Forms also keys its handlers by visual.
		/// </summary>
		public static void Register(Type viewType, Type handlerType) => s_handlers[viewType] = handlerType;

		/// <summary>The handler registered for the type, or else for its nearest base type.</summary>
		public static Type GetHandlerType(Type viewType)
		{
			for (Type type = viewType; type != null; type = type.BaseType)
				if (s_handlers.TryGetValue(type, out Type handler))
					return handler;
			return null;
		}

		public static TOut GetHandler<TOut>(Type type, params object[] args) where TOut : class
		{
			Type handlerType = GetHandlerType(type);
			return handlerType == null ? null : (TOut)Activator.CreateInstance(handlerType, args);
		}

		public static void RegisterAll(Type[] attrTypes)
		{
			Assembly[] assemblies = Device.PlatformServices.GetAssemblies();
			if (ExtraAssemblies != null)
				assemblies = assemblies.Union(ExtraAssemblies).ToArray();
			foreach (Assembly assembly in assemblies)
			{
				if (assembly.IsDynamic)
					continue;
				foreach (Type attrType in attrTypes)
					foreach (HandlerAttribute attribute in assembly.GetCustomAttributes(attrType).OfType<HandlerAttribute>())
						if (attribute.ShouldRegister())
							Register(attribute.TargetType, attribute.HandlerType);
				// This stub skips the effects of an assembly that has no
				// ResolutionGroupNameAttribute, while Xamarin.Forms registers them under the
				// assembly's full name in place of a group name.
				string resolutionName = assembly.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName;
				if (resolutionName != null)
					foreach (ExportEffectAttribute effect in assembly.GetCustomAttributes<ExportEffectAttribute>())
						Effects[resolutionName + "." + effect.Id] = effect.Type;
			}
			DependencyService.Initialize(assemblies);
		}
	}
}
