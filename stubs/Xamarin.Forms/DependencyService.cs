// Stands in for Xamarin.Forms: DependencyService, DependencyAttribute and DependencyFetchTarget.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Xamarin.Forms
{
	public enum DependencyFetchTarget
	{
		GlobalInstance,
		NewInstance
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class DependencyAttribute : Attribute
	{
		public DependencyAttribute(Type implementorType) => Implementor = implementorType;

		internal Type Implementor { get; }
	}

	/// <summary>Implementations come from Register calls and from [assembly: Dependency] attributes. The attributes are read from the
	/// assemblies the platform passes to Initialize (as Forms.Init does) and, failing that, from every assembly loaded in the process,
	/// read again when a lookup misses after more assemblies have loaded.</summary>
	public static class DependencyService
	{
		sealed class DependencyData
		{
			public object GlobalInstance;
			public Type ImplementorType;
		}

		static readonly object s_dependencyLock = new object();
		static readonly List<Type> DependencyTypes = new List<Type>();
		static readonly Dictionary<Type, DependencyData> DependencyImplementations = new Dictionary<Type, DependencyData>();
		static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
		static bool s_initialized;

		public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class => Get<T>(fallbackFetchTarget);

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			lock (s_dependencyLock)
			{
				// Device.PlatformServices in this stub falls back to DefaultPlatformServices, so a
				// lookup here works with no platform set up, where Xamarin.Forms throws until
				// Forms.Init has run.
				if (!s_initialized)
					Initialize(Device.PlatformServices.GetAssemblies());
				DependencyData data = Find(typeof(T));
				if (data == null && Scan(AssemblyLoadContext.GetLoadContext(typeof(DependencyService).Assembly).Assemblies.ToArray()))
					data = Find(typeof(T));
				if (data == null)
					return null;
				if (fetchTarget == DependencyFetchTarget.NewInstance)
					return (T)Activator.CreateInstance(data.ImplementorType, true);
				return (T)(data.GlobalInstance ??= Activator.CreateInstance(data.ImplementorType, true));
			}
		}

		public static void Register<T>() where T : class
		{
			lock (s_dependencyLock)
			{
				if (!DependencyTypes.Contains(typeof(T)))
					DependencyTypes.Add(typeof(T));
			}
		}

		public static void Register<T, TImpl>() where T : class where TImpl : class, T
		{
			lock (s_dependencyLock)
				DependencyImplementations[typeof(T)] = new DependencyData { ImplementorType = typeof(TImpl) };
		}

		public static void RegisterSingleton<T>(T instance) where T : class
		{
			lock (s_dependencyLock)
				DependencyImplementations[typeof(T)] = new DependencyData { ImplementorType = instance.GetType(), GlobalInstance = instance };
		}

		internal static void Initialize(Assembly[] assemblies)
		{
			lock (s_dependencyLock)
			{
				s_initialized = true;
				Scan(assemblies);
			}
		}

		static DependencyData Find(Type targetType)
		{
			if (DependencyImplementations.TryGetValue(targetType, out DependencyData data))
				return data;
			Type implementor = DependencyTypes.FirstOrDefault(t => targetType.IsAssignableFrom(t));
			if (implementor == null)
				return null;
			return DependencyImplementations[targetType] = new DependencyData { ImplementorType = implementor };
		}

		static bool Scan(IEnumerable<Assembly> assemblies)
		{
			bool found = false;
			foreach (Assembly assembly in assemblies)
			{
				if (!s_scanned.Add(assembly) || assembly.IsDynamic)
					continue;
				string name = assembly.GetName().Name;
				if (name.StartsWith("System.", StringComparison.Ordinal) || name.StartsWith("Microsoft.", StringComparison.Ordinal) || name == "mscorlib" || name == "netstandard")
					continue;
				foreach (DependencyAttribute attribute in assembly.GetCustomAttributes<DependencyAttribute>())
				{
					if (attribute.Implementor != null && !DependencyTypes.Contains(attribute.Implementor))
					{
						DependencyTypes.Add(attribute.Implementor);
						found = true;
					}
				}
			}
			return found;
		}
	}
}
