// Stands in for Xamarin.Forms: the attributes and service interfaces of XAML (content property, constructor parameters, compilation
// options, markup extensions and the services handed to them). The XAML loader itself sits in Xaml/.
using System;
using System.Reflection;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name) => Name = name;

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ParameterAttribute : Attribute
	{
		public ParameterAttribute(string name) => Name = name;

		public string Name { get; }
	}
}

namespace Xamarin.Forms.Internals
{
	[AttributeUsage(AttributeTargets.All)]
	public class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;

		public PreserveAttribute(bool allMembers, bool conditional)
		{
			AllMembers = allMembers;
			Conditional = conditional;
		}

		public PreserveAttribute()
		{
		}
	}
}

namespace Xamarin.Forms.Xaml
{
	[Flags]
	public enum XamlCompilationOptions
	{
		Skip = 1 << 0,
		Compile = 1 << 1
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
	public sealed class XamlCompilationAttribute : Attribute
	{
		public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;

		public XamlCompilationOptions XamlCompilationOptions { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class XamlFilePathAttribute : Attribute
	{
		/// <summary>
		/// This stub drops filePath and has no FilePath property. In Xamarin.Forms the parameter is
		/// marked CallerFilePath and its value is kept in FilePath.
		/// </summary>
		public XamlFilePathAttribute(string filePath = "")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class XamlResourceIdAttribute : Attribute
	{
		public XamlResourceIdAttribute(string resourceId, string path, Type type)
		{
			ResourceId = resourceId;
			Path = path;
			Type = type;
		}

		public string ResourceId { get; set; }

		public string Path { get; set; }

		public Type Type { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class RuntimeNamePropertyAttribute : Attribute
	{
		public RuntimeNamePropertyAttribute(string name) => Name = name;

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class AcceptEmptyServiceProviderAttribute : Attribute
	{
	}

	public interface IMarkupExtension
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IMarkupExtension<out T> : IMarkupExtension
	{
		new T ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IValueProvider
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IProvideValueTarget
	{
		object TargetObject { get; }

		object TargetProperty { get; }
	}

	public interface IRootObjectProvider
	{
		object RootObject { get; }
	}

	public interface IXamlTypeResolver
	{
		Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);

		bool TryResolve(string qualifiedTypeName, out Type type);
	}

	public interface IReferenceProvider
	{
		object FindByName(string name);
	}
}
