// Stand-in for the members of Xamarin.Android's OpenTK-1.0 (ES 2.0/3.0) that 002 calls and the served OpenTK 2.0 package does not have; they map onto OpenTK 2.0's own.
using System;

namespace OpenTK.Graphics.ES20
{
    public static class XamarinGL
    {
        extension(GL)
        {
            public static ErrorCode GetErrorCode() => GL.GetError();

            public static void TexImage2D<T>(TextureTarget target, int level, PixelFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, T[] pixels) where T : struct =>
                GL.TexImage2D(target, level, (PixelInternalFormat)internalformat, width, height, border, format, type, pixels);
        }

        extension(RenderbufferInternalFormat)
        {
            public static RenderbufferInternalFormat Rgba8Oes => (RenderbufferInternalFormat)0x8058;
        }

        extension(TextureTarget)
        {
            public static TextureTarget TextureExternalOes => (TextureTarget)0x8d65;
        }

        extension(All)
        {
            public static All ClipDistance0Apple => (All)0x3000;
        }
    }

    /// <summary>002 calls these ES 3.0 members by their full names from files that import ES 2.0.</summary>
    public static class XamarinGLES30
    {
        extension(ES30.GL)
        {
            public static ES30.ErrorCode GetErrorCode() => ES30.GL.GetError();

            public static void BufferData(ES30.BufferTarget target, IntPtr size, IntPtr data, ES30.BufferUsage usage) =>
                ES30.GL.BufferData(target, size.ToInt32(), data, (ES30.BufferUsageHint)usage);
        }
    }
}
