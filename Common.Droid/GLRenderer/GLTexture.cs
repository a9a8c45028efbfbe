/*
 * Decodes image streams into CPU-side pixel data and turns it into a GL texture on the first Bind,
 * then releases the CPU copy. Create decodes each stream with Android's BitmapFactory or, once the
 * static useSharpPng flag is set, the SharpPNG decoder. Exactly six images make a cube map, whose
 * faces are rescaled to power-of-two sizes unless supportsNPOTCubemaps is already true.
 * supportsNPOTCubemaps is static and is only set inside Bind, so a cube map created before any
 * texture has been bound is always rescaled. The public constructor wraps an existing GL handle
 * instead, and Bind then only binds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;
using OpenTK.Graphics.ES20;
using Android.Graphics;
using Android.Opengl;
using Android.OS;
using Common.DependencyServices;
using System.IO;

namespace Common.Droid.GLRenderer
{
    public class GLTexture : Texture
    {
        /// <summary>
        /// -1 means no GL texture yet; Bind creates one on first use.
        /// </summary>
        public int Handle = -1;
        /// <summary>
        /// Pending pixel data, held until Bind uploads it and then cleared. It is null for textures
        /// wrapped from an existing handle.
        /// </summary>
        protected List<BitmapData> bitmaps = new List<BitmapData>();
        public TextureTarget Target;
        protected bool cubemap;
        bool disposed = false;

        /// <summary>
        /// Static and only ever set to true. After a PNG fails to decode, or on any decode below
        /// KitKat, later PNGs try SharpPNG first.
        /// </summary>
        static bool useSharpPng;
        /// <summary>
        /// Sets disposed so later Bind calls do nothing. The GL handle goes to GLDisposeQueue and
        /// pending pixels are released.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                disposed = true;
                if (Handle != -1)
                {
                    GLDisposeQueue.DeleteTextures(Handle);
                    Handle = -1;
                }
                if (bitmaps != null)
                {
                    foreach (var bmp in bitmaps)
                        bmp?.Dispose();
                    bitmaps.Clear();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// One decoded image, held either as an Android Bitmap or as raw bytes in Format.
        /// </summary>
        protected class BitmapData
        {
            public int Width;
            public int Height;
            public byte[] Data;
            public Bitmap Bitmap;
            public OpenTK.Graphics.ES20.PixelFormat Format;

            /// <summary>
            /// A Bitmap is first copied out as raw RGBA bytes. Each side then shrinks to the
            /// largest power of two not above it, with a floor of 2. For example, 300x100 becomes
            /// 256x64, and each output pixel takes source pixel (x*300/256, y*100/64) with integer
            /// division.
            /// </summary>
            public void ScaleToPOT()
            {
                if (Bitmap != null)
                {
                    var buffer = Java.Nio.ByteBuffer.Allocate(Bitmap.ByteCount);
                    Bitmap.CopyPixelsToBuffer(buffer);
                    buffer.Rewind();
                    Data = new byte[Bitmap.ByteCount];
                    buffer.Get(Data);
                    buffer.Dispose();
                    Bitmap.Dispose();
                    Bitmap = null;
                    Format = OpenTK.Graphics.ES20.PixelFormat.Rgba;
                }

                if (Data != null)
                {
                    // Bytes per pixel: 4 for RGBA, 3 for RGB, and 1 for any other format.
                    int numcomponents = 1;
                    if (Format == OpenTK.Graphics.ES20.PixelFormat.Rgba)
                        numcomponents = 4;
                    else if (Format == OpenTK.Graphics.ES20.PixelFormat.Rgb)
                        numcomponents = 3;

                    int width = Width;
                    int height = Height;
                    int pot_width = 2;
                    int pot_height = 2;
                    for (; pot_width * 2 <= width; pot_width *= 2) ;
                    for (; pot_height * 2 <= height; pot_height *= 2) ;
                    if (pot_width != width || pot_height != height)
                    {
                        var data = new byte[pot_width * pot_height * numcomponents];

                        // Nearest neighbour sampling
                        int lastbottom = -1;
                        for (int y = 0; y < pot_height; y++)
                        {
                            int pos = y * height / pot_height * width * numcomponents;
                            int currentoutput = y * pot_width * numcomponents;

                            // A repeated source row only occurs when the source is one row high,
                            // since the height is then raised to 2. The previous output row is
                            // copied instead of being sampled again.
                            if (pos == lastbottom)
                            {
                                System.Buffer.BlockCopy(data, currentoutput - pot_width * numcomponents, data, currentoutput, pot_width * numcomponents);
                                continue;
                            }
                            lastbottom = pos;

                            for (int i = 0; i < pot_width; i++)
                            {
                                int inputpos = pos + i * width / pot_width * numcomponents;

                                int currentoutputpix = currentoutput + i * numcomponents;
                                for (int j = numcomponents; j > 0; j--)
                                    data[currentoutputpix++] = Data[inputpos++];
                            }
                        }
                        Width = pot_width;
                        Height = pot_height;
                        Data = data;
                    }
                }
            }

            public void Dispose()
            {
                Data = null;
                Bitmap?.Dispose();
            }
        }

        private GLTexture(int w, int h, string src) : base(w, h, src)
        {

        }

        /// <summary>
        /// Wraps a texture that already exists in GL. bitmaps is null, so Bind skips uploading and
        /// only binds Handle with the given target.
        /// </summary>
        public GLTexture(int handle, int width, int height, string src, TextureTarget target = TextureTarget.Texture2D) : base(width, height, src)
        {
            Handle = handle;
            Target = target;
            bitmaps = null;
        }

        static bool supportsNPOTCubemaps;

        /// <summary>
        /// Each stream must be seekable, because every attempt rewinds it. ispng comes from the src
        /// suffix and applies to all streams. A stream that fails three attempts adds nothing, and
        /// if no stream decodes, indexing pending_bitmaps[0] throws.
        /// </summary>
        public static GLTexture Create(System.IO.Stream[] datas, string src)
        {
            var pending_bitmaps = new List<BitmapData>();

            foreach (var stream in datas)
            {
                bool ispng = src.EndsWith("png");

                // Load image, trying different variants
                for (int i = 0; i < 3; ++i)
                {
                    stream.Seek(0, SeekOrigin.Begin);

                    // Read with regular image loaders
                    int width = 0, height = 0;
                    byte[] bytes = null;
                    var format = OpenTK.Graphics.ES20.PixelFormat.Rgba;
                    // A SharpPNG failure leaves bytes null, so the same attempt falls through to
                    // BitmapFactory.
                    if (ispng && useSharpPng)
                    {
                        try
                        {
                            // Decode with SharpPNG for 16 bit/8bit support
                            var decoder = new SharpPNG.GLImageDecoder();
                            var png = new SharpPNG.Png();
                            png.read(stream, decoder);
                            width = png.ihdr.width;
                            height = png.ihdr.height;
                            format = decoder.Format;
                            bytes = decoder.Buffer;
                        }
                        catch (Exception ex)
                        {

                        }
                    }

                    if (bytes == null)
                    {
                        var opts = new BitmapFactory.Options();
                        // From KitKat on, colours are decoded unpremultiplied; older versions
                        // switch later PNGs to SharpPNG.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                            opts.InPremultiplied = false;
                        else
                            useSharpPng = true; // Fallback for premultiply issues

                        var bitmap = BitmapFactory.DecodeStream(stream, null, opts);
                        // A failed PNG decode enables SharpPNG for the next attempt on the same
                        // stream.
                        if (bitmap == null && ispng)
                        {
                            useSharpPng = true;
                            continue;
                        }

                        if (bitmap == null)
                            continue;
                        // Zero-sized images are discarded and the stream is read again.
                        if (bitmap.Width == 0 || bitmap.Height == 0)
                        {
                            bitmap.Dispose();
                            continue;
                        }
                        pending_bitmaps.Add(new BitmapData() { Width = bitmap.Width, Height = bitmap.Height, Bitmap = bitmap });
                        break;
                    }
                    else
                    {
                        pending_bitmaps.Add(new BitmapData() { Width = width, Height = height, Data = bytes, Format = format });
                        break;
                    }
                }
            }

            if (!supportsNPOTCubemaps && pending_bitmaps.Count == 6)
            {
                // Rebake cubemap as POT
                foreach (var bitmap in pending_bitmaps)
                    bitmap.ScaleToPOT();
            }

            // Only a count of exactly six makes a cube map. For any other count, Bind uploads just
            // the first image, and the texture size comes from that image.
            return new GLTexture(pending_bitmaps[0].Width, pending_bitmaps[0].Height, src) { bitmaps = pending_bitmaps, cubemap = (pending_bitmaps.Count == 6), Target = (pending_bitmaps.Count == 6) ? TextureTarget.TextureCubeMap : TextureTarget.Texture2D};
        }

        /// <summary>
        /// pixels must hold width*height*4 bytes in ARGB_8888 layout. The result is JPEG at quality
        /// 88.
        /// </summary>
        public static byte[] SaveAsJpeg(byte[] pixels, int width, int height)
        {
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            bitmap.CopyPixelsFromBuffer(Java.Nio.ByteBuffer.Wrap(pixels));
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 88, stream);
                var result = stream.ToArray();
                return result;
            }
        }

        /// <summary>
        /// The first call creates the GL texture, uploads the pending pixels with linear filtering
        /// and edge clamping, and frees the CPU copy. Later calls only bind.
        /// </summary>
        public void Bind()
        {
            if (disposed)
                return;

            if (Handle == -1)
            {
                Handle = GL.GenTexture();

                // Once set, this static flag stops later Create calls from rescaling cube maps.
                if (!supportsNPOTCubemaps)
                {
                    if (Renderer.Extensions.Contains("GL_OES_texture_npot") || Renderer.Extensions.Contains("GL_ARB_texture_non_power_of_two"))
                        supportsNPOTCubemaps = true;
                }

                GL.BindTexture(Target, Handle);
                {
                    if (cubemap)
                    {
                        // Images are uploaded to faces in stream order, starting at positive X.
                        for (int i = 0; i < bitmaps.Count; i++)
                        {
                            if (bitmaps[i].Bitmap != null)
                                GLUtils.TexImage2D((int)(TextureTarget.TextureCubeMapPositiveX + i), 0, bitmaps[i].Bitmap, 0);
                            else
                                GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX + i, 0, bitmaps[i].Format, bitmaps[i].Width, bitmaps[i].Height, 0, bitmaps[i].Format, PixelType.UnsignedByte, bitmaps[i].Data);
                        }
                    }
                    else if (bitmaps != null)
                    {
                        // A Bitmap is uploaded by GLUtils with its own format; raw bytes use
                        // Format for both internal and source format.
                        if (bitmaps[0].Bitmap != null)
                            GLUtils.TexImage2D((int)TextureTarget.Texture2D, 0, bitmaps[0].Bitmap, 0);
                        else
                            GL.TexImage2D(TextureTarget.Texture2D, 0, bitmaps[0].Format, bitmaps[0].Width, bitmaps[0].Height, 0, bitmaps[0].Format, PixelType.UnsignedByte, bitmaps[0].Data);
                    }

                    GL.TexParameter(Target, TextureParameterName.TextureMinFilter, (int)All.Linear);
                    GL.TexParameter(Target, TextureParameterName.TextureMagFilter, (int)All.Linear);
                    GL.TexParameter(Target, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
                    GL.TexParameter(Target, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
                }

                if (bitmaps != null)
                {
                    foreach (var bmp in bitmaps)
                        bmp?.Dispose();
                    bitmaps.Clear();
                }
            }
            else
                GL.BindTexture(Target, Handle);
        }

        /// <summary>
        /// Changes whichever texture is currently bound to Target, so call it after Bind.
        /// </summary>
        public void SetFilteringOnlyOnBound(TextureMinFilter filter)
        {
            GL.TexParameter(Target, TextureParameterName.TextureMinFilter, (int)filter);
            GL.TexParameter(Target, TextureParameterName.TextureMagFilter, (int)filter);
        }

        /// <summary>
        /// Like the filtering setter, this acts on the texture currently bound to Target.
        /// </summary>
        public void SetWrapMode(TextureWrapMode wrapMode)
        {
            GL.TexParameter(Target, TextureParameterName.TextureWrapS, (int)wrapMode);
            GL.TexParameter(Target, TextureParameterName.TextureWrapT, (int)wrapMode);
        }
    }
}
