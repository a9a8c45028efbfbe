// Stands in for BimServer.Rendering.BitmapFont, the bitmap-font loader the map's text signs are drawn with. There is no
// drawing, so a font carries no glyphs; GetEmbeddedResource finds an embedded resource by its full name in the loaded
// assemblies, as the images for the map's bitmaps are.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;

namespace BimServer.Rendering.BitmapFont
{
	public class BitmapFont
	{
	}

	public static class BitmapFontLoader
	{
		public static Stream GetEmbeddedResource(string name)
		{
			var assembly = AssemblyLoadContext.GetLoadContext(typeof(BitmapFontLoader).Assembly).Assemblies.FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name));
			return assembly?.GetManifestResourceStream(name);
		}
	}
}
