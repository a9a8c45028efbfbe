/*
 * Holds the texture bytes, texture names and a SphericalViewRenderer for a spherical display.
 * SetTexture copies a whole stream into a byte array, stores the names and raises
 * TextureLoadedHandler. Visibility and refresh requests pass straight to the renderer, and Dispose
 * drops the texture data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Common.Controls
{
    public class SphericalView : View, IDisposable
    {
        public static readonly BindableProperty IsLivestreamProperty = BindableProperty.Create(nameof(IsLivestream), typeof(bool), typeof(SphericalView), false);

        public event EventHandler TextureLoadedHandler;

        /// <summary>
        /// Each view creates its own renderer along with itself.
        /// </summary>
        public SphericalViewRenderer Renderer { get; } = new SphericalViewRenderer();

        public byte[] Texture { get; private set; }

        public List<string> TextureNames { get; private set; }

        public bool IsLivestream
        {
            get => (bool)GetValue(IsLivestreamProperty);
            set => SetValue(IsLivestreamProperty, value);
        }

        public void SetTexture(Stream texture, List<string> names)
        {
            using (var buffer = new MemoryStream())
            {
                // Reads from the stream's current position to its end. The stream is not disposed
                // here, so the caller keeps ownership of it.
                texture.CopyTo(buffer);
                Texture = buffer.ToArray();
            }
            TextureNames = names;
            // Raised only after both Texture and TextureNames are set, so handlers can read
            // either.
            TextureLoadedHandler?.Invoke(this, EventArgs.Empty);
        }

        public void SetRendererVisibility(bool visible)
        {
            Renderer.IsVisible = visible;
        }

        public void RequestRefresh(bool force)
        {
            Renderer.RequestRefresh();
        }

        public void Dispose()
        {
            Texture = null;
            TextureNames = null;
        }
    }
}
