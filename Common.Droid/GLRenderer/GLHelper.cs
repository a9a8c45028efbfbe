/*
 * Compiles and links GLSL programs and reads embedded resources for the GL renderer. CreateProgram
 * compiles each stage with CreateShader, attaches the stages and binds attribute indices before
 * linking. It throws InvalidOperationException on any create, compile or link failure. With
 * isfilenames set, shader sources are embedded-resource names, resolved through
 * GetEmbeddedResourceStream by a case-insensitive suffix match.
 */
using System;
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using OpenTK.Graphics.ES20;
using Android.Graphics;
using Android.OS;
using Java.Nio;

namespace Common.Droid.GLRenderer
{
    public class GLHelper
    {
        const int GEOMETRY_SHADER_EXT = 0x8DD9;

        /// <summary>
        /// Does nothing outside a GL context, and below Lollipop the program is left in place.
        /// </summary>
        public static void DeleteProgram(int program)
        {
            if (!Renderer.InGLContext)
                return;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                GL.DeleteProgram(program);
        }

        /// <summary>
        /// Two-stage overload: vertex and fragment shaders only, no geometry stage.
        /// </summary>
        public static int CreateProgram(string vertexsrc, string pixelsrc, bool isfilenames = false, string[] attribs = null, string prefixshader = "")
        {
            return CreateProgram(vertexsrc, null, pixelsrc, isfilenames, attribs, prefixshader);
        }

        public static int CreateProgram(string vertexsrc, string geosrc, string pixelsrc, bool isfilenames = false, string[] attribs = null, string prefixshader = "", Action<int> beforelink = null)
        {
            // A null prefix becomes empty, so CreateShader always gets two source strings.
            if (prefixshader == null)
                prefixshader = "";
            var vertexShader = CreateShader(ShaderType.VertexShader, vertexsrc, isfilenames, prefixshader);
            // The geometry stage is requested through a numeric ShaderType cast and is skipped
            // when geosrc is null. A null pixelsrc likewise leaves out the fragment stage.
            var geoShader = geosrc == null ? 0 : CreateShader((ShaderType)GEOMETRY_SHADER_EXT, geosrc, isfilenames, prefixshader); // ShaderType.GeometryShader
            var pixelShader = pixelsrc == null ? 0 : CreateShader(ShaderType.FragmentShader, pixelsrc, isfilenames, prefixshader);

            int program = GL.CreateProgram();
            if (program == 0)
                throw new InvalidOperationException("Unable to create program");

            GL.AttachShader(program, vertexShader);
            if (geoShader > 0)
                GL.AttachShader(program, geoShader);
            if (pixelShader > 0)
                GL.AttachShader(program, pixelShader);

            // Attribute locations must be bound before linking to take effect. The default pair
            // puts vPosition at 0 and vTexCoords at 1, the indices Render enables.
            if (attribs != null)
            {
                for (int i = 0; i < attribs.Length; i++)
                    GL.BindAttribLocation(program, i, attribs[i]);
            }
            else
            {
                GL.BindAttribLocation(program, 0, "vPosition");
                GL.BindAttribLocation(program, 1, "vTexCoords");
            }

            // Runs after attaching and binding but before linking, so callers can add further
            // pre-link settings.
            if (beforelink != null)
                beforelink(program);

            GL.LinkProgram(program);
            int linkStatus = 0;
            GL.GetProgram(program, ProgramParameter.LinkStatus, out linkStatus);

            // On link failure the program is deleted before throwing, so no half-made program is
            // returned.
            if (linkStatus == 0)
            {
                int logLength = 0;
                GL.GetProgram(program, ProgramParameter.InfoLogLength, out logLength);
                if (logLength > 0)
                {
                    StringBuilder log = new StringBuilder(logLength);
                    GL.GetProgramInfoLog(program, logLength, out logLength, log);
                } 

                GL.DeleteProgram(program);
                throw new InvalidOperationException("Unable to link program");
            }

            return program;
        }

        /// <summary>
        /// Matches any manifest name ending in "." plus the file name, ignoring case, so
        /// "basic.vsh" finds "App.Shaders.Basic.VSH". Zero matches or more than one match throws.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
		{
			// Ouch! Mono lookup is case sensitive :p!
            var resourceNames = assembly.GetManifestResourceNames().Where(x => x.EndsWith("." + resourceFileName, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            if (!resourceNames.Any())
				throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));

			if (resourceNames.Count() > 1)
				throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName, System.Environment.NewLine, string.Join(System.Environment.NewLine, resourceNames)));

			return assembly.GetManifestResourceStream(resourceNames.Single());
		}

        /// <summary>
        /// Copies the whole resource into memory and returns its bytes.
        /// </summary>
        public static byte[] GetEmbeddedResourceBytes(Assembly assembly, string resourceFileName)
        {
            Stream stream = GetEmbeddedResourceStream(assembly, resourceFileName);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static string GetEmbeddedResourceString(Assembly assembly, string resourceFileName)
        {
            Stream stream = GetEmbeddedResourceStream(assembly, resourceFileName);
            using (StreamReader reader = new System.IO.StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// When isfilename is true, source is replaced by the text of the embedded resource of that
        /// name before compiling.
        /// </summary>
        public static int CreateShader(ShaderType type, string source, bool isfilename = false, string prefixshader="")
        {
            var result = GL.CreateShader(type);
            if (result == 0)
                throw new InvalidOperationException("Unable to create shader");

            if (isfilename)
            {
                string file = source;
                source = GetEmbeddedResourceString(typeof(GLHelper).Assembly, file);
            }

            // The prefix and source go in as two strings that GLSL joins in order, so a prefix can
            // carry #define or #extension lines.
            GL.ShaderSource(result, 2, new string[] { prefixshader, source }, (int[])null);
            GL.CompileShader(result);

            int compileStatus = 0;
            GL.GetShader(result, ShaderParameter.CompileStatus, out compileStatus);
            // The compile log is put into the exception message, and the failed shader is deleted
            // first.
            if (compileStatus == 0)
            {
                int logLength = 0;
                GL.GetShader(result, ShaderParameter.InfoLogLength, out logLength);
                StringBuilder log = new StringBuilder(logLength);
                if (logLength > 0)
                    GL.GetShaderInfoLog(result, logLength, out logLength, log);
                GL.DeleteShader(result);

                throw new InvalidOperationException("Unable to compile " + type.ToString() + ":\n" + log);
            }

            return result;
        }
    }
}
