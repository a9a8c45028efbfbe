// Stands in for TileEngine.TileProvider: a tile provider says how map coordinates lie on the tile pyramid, as a point of
// the unit square that one tile covers at zoom level 0 (tiles are TileSize pixels; each zoom level doubles the pixels).
// MapTilerTileProvider serves the world map in its styles; map coordinates are (latitude, longitude), projected with Web
// Mercator. No tile is fetched.
using System;
using RalsaRo.Geometry2D;

namespace TileEngine.TileProvider
{
	public abstract class TileProviderBase
	{
		public virtual int TileSize => 256;

		public abstract Double2 MapToWorld(Double2 map);

		public abstract Double2 WorldToMap(Double2 world);
	}

	public class MapTilerTileProvider : TileProviderBase
	{
		public enum Type
		{
			Satellite,
			Streets,
			Terrain,
			Green,
			Gray
		}

		MapTilerTileProvider(Type style)
		{
			Style = style;
		}

		public Type Style { get; }

		public static MapTilerTileProvider Create(Type style) => new MapTilerTileProvider(style);

		public override Double2 MapToWorld(Double2 map)
		{
			var lat = map.X * Math.PI / 180;
			return new Double2((map.Y + 180) / 360, (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2);
		}

		public override Double2 WorldToMap(Double2 world)
		{
			var lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * world.Y)));
			return new Double2(lat * 180 / Math.PI, world.X * 360 - 180);
		}
	}
}
