/*
 * Converts between geographic latitude/longitude and a site's world coordinates, using either a
 * manual spherical-mercator mapping or a supplied reprojection delegate. Which one is used is
 * decided once, at construction, from the site mapping XML. The LatLongMapping parsed from that
 * XML supplies origins, rotation, offsets and the coordinate system, and reports a manual mapping
 * when no coordinate system code is present. Each public conversion dispatches on that flag to one
 * of two mutually inverse private paths. ReadGridFile separately builds an EPSGGrid, the type the
 * grid loader returns, from a zip of CSV grids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace RalsaRo.Util
{
    public class GisTransformHelper
    {
        public GisTransformHelper(string siteMappingXML, Func<double[], string, string, double[]> proj4Reproject, Func<string, EPSGGrid> gridLoader = null)
        {
            // The out argument writes the ManualMapping field directly, so the dispatch flag is
            // fixed here and nothing in this class changes it later.
            GPSMapping = new LatLongMapping(siteMappingXML, out ManualMapping);
            this.Proj4Reproject = proj4Reproject;
            GridLoader = gridLoader;
        }

        /// <summary>
        /// X of the pair is read as latitude and Y as longitude.
        /// </summary>
        public Geometry3D.Double3 LatLongToWorld(Geometry2D.Double2 latLong)
        {
            return LatLongToWorld(latLong.X, latLong.Y);
        }

        public Geometry3D.Double3 LatLongToWorld(double lat, double lon)
        {
            if (ManualMapping)
            {
                return ManualLatLongToWorld(lat, lon);
            }
            else
            {
                return Proj4LatLongToWorld(lat, lon);
            }
        }

        public Geometry2D.Double2 WorldToLatLong(Geometry3D.Double3 worldPos)
        {
            if (ManualMapping)
            {
                return ManualWorldToLatLong(worldPos);
            }
            else
            {
                return Proj4WorldToLatLong(worldPos);
            }
        }

		private Geometry3D.Double3 ManualLatLongToWorld(double lat, double lon)
		{
			Geometry2D.Double2 gis = new Geometry2D.Double2(lat, lon);
			Geometry2D.Double2 sph = LatLongToSphericalMercator(gis);
			return SphericalMercatorToWorld(sph);
		}

		private Geometry2D.Double2 ManualWorldToLatLong(Geometry3D.Double3 pos)
		{
			Geometry2D.Double2 sph = WorldToSphericalMercator(pos);
			return SphericalMercatorToLatLong(sph);
		}

        private Geometry3D.Double3 Proj4LatLongToWorld(double lat, double lon)
        {
            var fromCode = GPSMapping.CoordinateSystemCode;

            // The grid loader, if any, is invoked on every conversion with the coordinate system
            // ID and nothing here caches its result; without a loader a null grid is passed on.
            var grid = GridLoader != null ? GridLoader(GPSMapping.CoordinateSystemID) : null;

            var sph = ProjUtilities.FromWSG84(fromCode, grid, lon, lat, Proj4Reproject);

            // Apply the offsets. Positive X points East, and positive Y points South.
            // north in the UI refers to the opposite direction, so we need to invert the Y offset.

            double x = sph.X - GPSMapping.OffsetX;
            // Example: projected (1000, 2000) with OffsetX 100 and OffsetY 500 gives world (900,
            // 0, -1500); world Y is always 0.
            double z = -(sph.Y - GPSMapping.OffsetY);


            return new Geometry3D.Double3(x, 0, z);
        }

		private Geometry2D.Double2 Proj4WorldToLatLong(Geometry3D.Double3 pos)
        {
            var fromCode = GPSMapping.CoordinateSystemCode;
            var grid = GridLoader != null ? GridLoader(GPSMapping.CoordinateSystemID) : null;

            // Apply the offsets. Positive X points East, and positive Y points South.
            // north in the UI refers to the opposite direction, so we need to invert the Y offset.

            double x = pos.X + GPSMapping.OffsetX;
            // Inverse of Proj4LatLongToWorld: world (900, 0, -1500) with the same offsets restores
            // projected (1000, 2000) before reprojecting back; world Y is ignored.
            double y = -pos.Z + GPSMapping.OffsetY;

            var res = ProjUtilities.ToWSG84(fromCode, grid, x, y, Proj4Reproject);

            return new Geometry2D.Double2(res.X, res.Y);
        }

		private Geometry2D.Double2 LatLongToSphericalMercator(Geometry2D.Double2 latLong)
		{
			//We subtract the "position of gis origo" to saving a few mathematical operations in the process.
			Geometry2D.Double2 gis_origo_in_spheric = LatLongToPosIgnoreWorldCenter(GPSMapping.GisOrigo);
			// The result is in metres relative to the GIS origin, so the origin itself maps to (0,
			// 0); positive X lies east of it and positive Y south, because tile Y grows southward.
			Geometry2D.Double2 spheric_unrotated = LatLongToPosIgnoreWorldCenter(latLong) - gis_origo_in_spheric;

			return spheric_unrotated;
		}

		private Geometry2D.Double2 SphericalMercatorToLatLong(Geometry2D.Double2 pos)
		{
			//We subtract the "position of gis origo" to saving a few mathematical operations in the process.
			Geometry2D.Double2 spheric = pos + LatLongToPosIgnoreWorldCenter(GPSMapping.GisOrigo);
			// The origin's position was added back above, undoing the subtraction in
			// LatLongToSphericalMercator before the tile is inverted.
			return PosToLatLongIgnoreWorldsCenter(spheric);
		}

		private Geometry3D.Double3 SphericalMercatorToWorld(Geometry2D.Double2 pos)
		{

			// North goes straight into Math.Cos and Math.Sin, so it is taken as radians; the point
			// is rotated counterclockwise about the GIS origin before WorldOrigo is added.
			double north = GPSMapping.North;

			Geometry2D.Double2 p = new Geometry2D.Double2(
				 pos.X * Math.Cos(north) - pos.Y * Math.Sin(north),
				 pos.X * Math.Sin(north) + pos.Y * Math.Cos(north)) * 1.0; //Scale - this parameter is set in the meta data section and thus unused. It should always be set to 1.0

			// WorldOrigo (WorldX, WorldZ) is where the GIS origin lands in the world.
			Geometry2D.Double2 p2 = p + GPSMapping.WorldOrigo;

			return new Geometry3D.Double3(p2.X, 0, p2.Y);
		}

		private Geometry2D.Double2 WorldToSphericalMercator(Geometry3D.Double3 pos) //Inverted  Sphere to world function.
		{
			Geometry2D.Double2 p2 =
				  (pos.XZ
				- GPSMapping.WorldOrigo) * 1.0; //Scale - An extra sanity-check - see the comment above.

			// Rotating by the negated angle undoes the rotation in SphericalMercatorToWorld; only
			// X and Z of the world position are used.
			double north = -GPSMapping.North;

			return new Geometry2D.Double2(
				 p2.X * Math.Cos(north) - p2.Y * Math.Sin(north),
				 p2.X * Math.Sin(north) + p2.Y * Math.Cos(north));
		}

		/// <summary>
		/// Metres per full unit of tile X, which spans the whole longitude range; it is scaled per
		/// site by GetScale.
		/// </summary>
		private const double EarthSize = 40075016.68557849;

		private Geometry2D.Double2 LatLongToPosIgnoreWorldCenter(Geometry2D.Double2 latLong)
		{
			double scale = GetScale();
			// Example: with the origin at latitude 60 the scale is 0.5, so one tile unit spans
			// about 20037508 metres and one degree of longitude about 55660 metres.
			var pos = LatLongToTile(latLong) * (EarthSize * scale);
			return pos;
		}

		private Geometry2D.Double2 PosToLatLongIgnoreWorldsCenter(Geometry2D.Double2 pos)
		{
			double scale = GetScale();
			var latlong = pos * (1.0 / (EarthSize * scale));
			return TileToLatLong(latlong);
		}

		private double GetScale()
		{
			// Cosine of the origin latitude (GisOrigo.X, in degrees); every point uses this single
			// factor taken at the origin, not one at its own latitude.
			return Math.Cos(GPSMapping.GisOrigo.X * Math.PI / 180.0);
		}

		private static Geometry2D.Double2 LatLongToTile(Geometry2D.Double2 latlong)
		{
			// Web-Mercator normalisation to 0..1: longitude 0 gives X 0.5 and longitude 90 gives
			// 0.75; latitude 0 gives Y 0.5, and Y falls toward 0 going north.
			var tile = new Geometry2D.Double2(
				latlong.Y / 360.0 + 0.5
				,
				0.5 - (Math.Log(Math.Tan((90 + latlong.X) * Math.PI / 360.0)) / Math.PI) * 0.5
				);

			return tile;
		}

		private Geometry2D.Double2 TileToLatLong(Geometry2D.Double2 pos)
		{
			// Inverts LatLongToTile: Y 0.5 gives atan(1)/(pi/360) - 90 = 0 latitude, and X 0.75
			// gives longitude 90; the result is again (lat, long).
			Geometry2D.Double2 latlong = new Geometry2D.Double2(
				Math.Atan(Math.Exp(-(pos.Y - 0.5) * Math.PI / 0.5)) / (Math.PI / 360) - 90,
				(pos.X - 0.5) * 360
				);
			return latlong;
		}

		/// <summary>
		/// An entry named exactly toWSG84.csv fills GridToWSG84 and every other entry fills
		/// GridFromWSG84, so a later non-matching entry overwrites an earlier one.
		/// </summary>
		public static EPSGGrid ReadGridFile(byte[] zipFile)
        {
            EPSGGrid res = new EPSGGrid();
            int w = 0;
            int h = 0;

            using (Stream s = new MemoryStream(zipFile))
            using (ZipArchive archive = new ZipArchive(s, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    using (Stream entryStream = entry.Open())
                    using (StreamReader reader = new StreamReader(entryStream))
                    {
                        if (entry.Name == "toWSG84.csv")
                        {
                            res.GridToWSG84 = ReadSingleGridCSV(reader, ref w, ref h);
                        }
                        else
                        {
                            res.GridFromWSG84 = ReadSingleGridCSV(reader, ref w, ref h);
                        }

                    }

                }
            }

            // Each ReadSingleGridCSV call resets width and height, so these come from the last
            // entry read; an empty archive leaves both 0.
            res.Width = w;
            res.Height = h;
            return res;
        }

        /// <summary>
        /// Each non-empty line is one grid row of repeated x, y, OffsetX, OffsetY groups, parsed
        /// with the invariant culture.
        /// </summary>
        private static List<EPSGGridPoint> ReadSingleGridCSV(StreamReader reader, ref int width, ref int height)
        {
            List<EPSGGridPoint> res = new List<EPSGGridPoint>();
            height = 0;
            width = 0;
            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();
                if (line != "")
                {
                    var values = line.Split(',');
                    int numVals = values.Length;
                    // Example: 8 values give two points and width 2; a count that isn't a multiple
                    // of four reads past the array and throws IndexOutOfRangeException.
                    for (int i = 0; i < numVals; i += 4)
                    {
                        var gridPoint = new EPSGGridPoint();
                        gridPoint.x = double.Parse(values[i], CultureInfo.InvariantCulture);
                        gridPoint.y = double.Parse(values[i + 1], CultureInfo.InvariantCulture);
                        gridPoint.OffsetX = double.Parse(values[i + 2], CultureInfo.InvariantCulture);
                        gridPoint.OffsetY = double.Parse(values[i + 3], CultureInfo.InvariantCulture);
                        res.Add(gridPoint);
                    }

                    // Width reflects only the last non-empty line, while height counts all
                    // non-empty lines.
                    width = (numVals / 4);
                    height += 1;

                }
            }
            return res;
        }



        /// <summary>
        /// The mapping between the site and the gis example
        /// </summary>
        LatLongMapping GPSMapping;

        /// <summary>
        /// True if the mapping is a manual spherical mercator mapping
        /// </summary>
        bool ManualMapping;

        private const bool DebugValidation = false;

        private Func<double[], string, string, double[]> Proj4Reproject;
        private Func<string, EPSGGrid> GridLoader;
    }

    /// <summary>
    /// Holds one site's georeference parsed from XML: the GIS origin in degrees, the world point it
    /// maps to, the north rotation, projection offsets and coordinate system identifiers.
    /// </summary>
    public class LatLongMapping
    {

        public double Latitude { get;  set; }
        public double Longitude { get;  set; }
        public double WorldX { get;  set; }
        public double WorldZ { get;  set; }
        public double North { get;  set; }
        public double OffsetNorth { get;  set; }
        public double OffsetY { get;  set; }
        public double OffsetX { get;  set; }
        public string CoordinateSystemCode { get;  set; }
        public string CoordinateSystemID { get;  set; }



        public Geometry2D.Double2 GisOrigo
        {
            get
            {
                return new Geometry2D.Double2(
                Latitude, Longitude);
            }
        }
        public Geometry2D.Double2 WorldOrigo
        {
            get
            {
                return new Geometry2D.Double2(
                 WorldX, WorldZ);
            }
        }



        /// <summary>
        /// Properties are filled only from a GISMapping child element with XMLVersion 2; with no
        /// such element, or another version, they keep their defaults and the mapping counts as
        /// manual. A missing XMLVersion attribute throws.
        /// </summary>
        public LatLongMapping(string s, out bool manualMapping)
		{
            var doc = System.Xml.Linq.XElement.Parse(s);
            var element = doc.Element("GISMapping");
            if (element == null)
            {
                manualMapping = true;
                return;
            }


            var version = int.Parse(element.Attribute("XMLVersion").Value);

			if (version == 2)
			{
				Latitude = ParseDouble(element.Attribute("lat")?.Value);
				Longitude = ParseDouble(element.Attribute("long")?.Value);
				WorldX = ParseDouble(element.Attribute("worldX")?.Value);
				WorldZ = ParseDouble(element.Attribute("worldZ")?.Value);
				North = ParseDouble(element.Attribute("north")?.Value);
				OffsetX = ParseDouble(element.Attribute("offsetX")?.Value);
				OffsetY = ParseDouble(element.Attribute("offsetY")?.Value);
				OffsetNorth = ParseDouble(element.Attribute("offsetNorth")?.Value);
				CoordinateSystemID = element.Attribute("coordinateSystemID")?.Value;
				CoordinateSystemCode = element.Attribute("coordinateSystemCode")?.Value;
				// The literal text "null" is treated like an absent attribute.
				if (CoordinateSystemID == "null") CoordinateSystemID = null;
				if (CoordinateSystemCode == "null") CoordinateSystemCode = null;

				if (CoordinateSystemID == "null") CoordinateSystemID = null;
				if (CoordinateSystemCode == "null") CoordinateSystemCode = null;
			}

			// Any non-null code, even an empty string, selects the reprojection path.
			manualMapping = CoordinateSystemCode == null;
		}

        private static double ParseDouble(string str)
        {
            // Missing, empty or "null" attributes read as 0, so an absent lat or north places the
            // origin at 0 without error.
            if (string.IsNullOrEmpty(str) || str == "null") return 0;
            return double.Parse(str, CultureInfo.InvariantCulture);
        }
    }
}
