// Stands in for Xamarin.Forms.Platform.Android: Platform (the renderer of an element, made by the layout pass for what the pages show), the export
// attributes, ColorExtensions and ResourceManager.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

// Forms' own renderers that 002's derive from, where the platform's layout needs them: lists and tables hold their rows.
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(ListViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(TableViewRenderer))]

namespace Xamarin.Forms
{
	/// <summary>[assembly: ExportRenderer(typeof(element), typeof(renderer))], as in Xamarin.Forms; the Registrar keeps the renderer as the handler of the element type.</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(target, handler)
		{
		}

		public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(target, handler, supportedVisuals)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportCellAttribute : HandlerAttribute
	{
		public ExportCellAttribute(Type handler, Type target) : base(target, handler)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	// CreateRendererWithContext makes the renderer registered for the element's type (ExportRenderer) and hands it the element, which keeps it
	// for GetRenderer; the layout pass calls it for each element the pages show.
	public static class Platform
	{
		internal static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

		public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
		{
			Type handler = Registrar.GetHandlerType(element.GetType());
			if (handler == null)
				return null;
			var renderer = (IVisualElementRenderer)(handler.GetConstructor(new[] { typeof(Context) }) != null
				? Activator.CreateInstance(handler, context)
				: Activator.CreateInstance(handler));
			renderer.SetElement(element);
			return renderer;
		}

		public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self) =>
			new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));

		public static Color ToColor(this AColor color) => Color.FromUint((uint)color.ToArgb());
	}

	/// <summary>Drawables by file name, from the app's Resource class (the assembly marked as the application's resource designer).</summary>
	public static class ResourceManager
	{
		public static Type DrawableClass { get; set; }

		internal static void Init()
		{
			if (DrawableClass != null)
				return;
			ResourceDesignerAttribute designer = AssemblyLoadContext.GetLoadContext(typeof(Platform).Assembly).Assemblies.Where(a => !a.IsDynamic)
				.Select(a => a.GetCustomAttribute<ResourceDesignerAttribute>()).FirstOrDefault(d => d != null && d.IsApplication);
			Type resource = designer == null ? null : AssemblyLoadContext.GetLoadContext(typeof(Platform).Assembly).Assemblies.Select(a => a.GetType(designer.FullName)).FirstOrDefault(t => t != null);
			DrawableClass = resource?.GetNestedType("Drawable");
		}

		public static int GetDrawableByName(string name)
		{
			string memberName = System.IO.Path.GetFileNameWithoutExtension(name);
			FieldInfo field = DrawableClass?.GetField(memberName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			return field == null ? 0 : (int)field.GetValue(null);
		}
	}
}
