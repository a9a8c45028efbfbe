using System;
using RalsaRo.Geometry2D;
using TileEngine.TileProvider;

namespace FM.Controls
{
    // Drawing units (x right, y down) are laid so that the drawing's longer side spans the tile of zoom level 0
    public class DrawingTileProvider : TileProviderBase
    {
        readonly double size;

        public DrawingTileProvider(double width, double height)
        {
            Width = width;
            Height = height;
            size = Math.Max(width, height);
        }

        public double Width { get; }

        public double Height { get; }

        /// <summary>
        /// Dividing by the longer side maps the drawing into 0..1; for a 400×200 drawing, (400,
        /// 100) becomes (1, 0.25).
        /// </summary>
        public override Double2 MapToWorld(Double2 map) => map / size;

        public override Double2 WorldToMap(Double2 world) => world * size;
    }
}
