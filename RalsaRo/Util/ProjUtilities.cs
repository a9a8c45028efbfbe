/*
 * Converts between WGS84 longitude and latitude and a projected system named by an EPSG code. When
 * a proj4Reproject callback is given, it does the projection. Otherwise only UTM codes work,
 * through series for the transverse Mercator projection on the WGS84 ellipsoid. An optional
 * EPSGGrid then adds a bilinearly interpolated offset. FromWSG84 takes longitude first, while
 * ToWSG84 returns latitude in X and longitude in Y.
 */
using System;
using System.Globalization;
using RalsaRo.Geometry2D;

namespace RalsaRo.Util {
    public class ProjUtilities {
        public const string WSG84Code = "EPSG:4326";

        /// <summary>
        /// WGS84 semi-major axis in meters and flattening, the UTM scale factor on the central
        /// meridian, and the first and second eccentricity squared derived from them.
        /// </summary>
        const double A = 6378137.0;
        const double F = 1 / 298.257223563;
        const double K0 = 0.9996;
        const double E2 = F * (2 - F);
        const double EP2 = E2 / (1 - E2);

        public static Double2 FromWSG84(string code, EPSGGrid grid, double lon, double lat, Func<double[], string, string, double[]> proj4Reproject) {
            Double2 res;
            if (proj4Reproject != null) {
                // The callback gets the point as [x, y] together with the source and target codes,
                // and must return at least two values.
                var p = proj4Reproject(new[] { lon, lat }, WSG84Code, code);
                res = new Double2(p[0], p[1]);
            } else {
                bool south;
                int zone = UTMZone(code, out south);
                res = UTMForward(lon, lat, zone, south);
            }
            if (grid != null)
                res += GridOffset(grid.GridFromWSG84, grid.Width, grid.Height, lon, lat);
            return res;
        }

        public static Double2 ToWSG84(string code, EPSGGrid grid, double x, double y, Func<double[], string, string, double[]> proj4Reproject) {
            Double2 lonLat;
            if (proj4Reproject != null) {
                var p = proj4Reproject(new[] { x, y }, code, WSG84Code);
                lonLat = new Double2(p[0], p[1]);
            } else {
                bool south;
                int zone = UTMZone(code, out south);
                lonLat = UTMInverse(x, y, zone, south);
            }
            if (grid != null)
                lonLat += GridOffset(grid.GridToWSG84, grid.Width, grid.Height, x, y);
            return new Double2(lonLat.Y, lonLat.X);
        }

        static int UTMZone(string code, out bool south) {
            int epsg;
            // Both "EPSG:32632" and "32632" are accepted in any case, with surrounding spaces
            // trimmed; null fails like any unknown code.
            var s = code == null ? "" : code.Trim().ToUpperInvariant();
            if (s.StartsWith("EPSG:"))
                s = s.Substring(5);
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out epsg)) {
                // 32632 gives zone 32 in family 326, north; 32733 gives zone 33, south; 25832
                // gives zone 32, north.
                int zone = epsg % 100;
                int family = epsg / 100;
                if (zone >= 1 && zone <= 60 && (family == 326 || family == 327 || family == 258)) {
                    south = family == 327;
                    return zone;
                }
            }
            throw new NotSupportedException("No projection for coordinate system '" + code + "' without a proj4 reprojection");
        }

        /// <summary>
        /// Meridian arc length in meters from the equator to latitude phi, given in radians, as a
        /// series in the eccentricity squared.
        /// </summary>
        static double Meridian(double phi) {
            double e4 = E2 * E2, e6 = e4 * E2;
            return A * ((1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
                - (3 * E2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
                - 35 * e6 / 3072 * Math.Sin(6 * phi));
        }

        static Double2 UTMForward(double lon, double lat, int zone, bool south) {
            double phi = lat * Math.PI / 180;
            // Central meridian of the zone: zone 32 gives 31*6 - 177 = 9 degrees east.
            double lam0 = ((zone - 1) * 6 - 177) * Math.PI / 180;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            double n = A / Math.Sqrt(1 - E2 * sin * sin);
            double t = tan * tan;
            double c = EP2 * cos * cos;
            double a = cos * (lon * Math.PI / 180 - lam0);
            // A 500000 m false easting keeps eastings positive across the zone.
            double x = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6 + (5 - 18 * t + t * t + 72 * c - 58 * EP2) * Math.Pow(a, 5) / 120) + 500000;
            double y = K0 * (Meridian(phi) + n * tan * (a * a / 2 + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * EP2) * Math.Pow(a, 6) / 720));
            // Southern zones add a 10000000 m false northing.
            return new Double2(x, south ? y + 10000000 : y);
        }

        static Double2 UTMInverse(double x, double y, int zone, bool south) {
            double e4 = E2 * E2, e6 = e4 * E2;
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            // Removes the false northing and turns the northing into the rectifying latitude mu,
            // from which phi1 is the footpoint latitude.
            double mu = (south ? y - 10000000 : y) / K0 / (A * (1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + 151 * Math.Pow(e1, 3) / 96 * Math.Sin(6 * mu)
                + 1097 * Math.Pow(e1, 4) / 512 * Math.Sin(8 * mu);
            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double c1 = EP2 * cos * cos;
            double t1 = tan * tan;
            double n1 = A / Math.Sqrt(1 - E2 * sin * sin);
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sin * sin, 1.5);
            double d = (x - 500000) / (n1 * K0);
            double phi = phi1 - n1 * tan / r1 * (d * d / 2 - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * EP2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * EP2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lam = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * EP2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos;
            // Returned as longitude, latitude in degrees, the order that ToWSG84 then swaps.
            return new Double2((zone - 1) * 6 - 177 + lam * 180 / Math.PI, phi * 180 / Math.PI);
        }

        static Double2 GridOffset(System.Collections.Generic.List<EPSGGridPoint> points, int width, int height, double x, double y) {
            // An empty list, or a grid with fewer than 2 points in either direction, gives no
            // offset.
            if (points.Count == 0 || width < 2 || height < 2)
                return Double2.Zero;
            var p0 = points[0];
            // The spacing is taken from the first row and column, so the points must form a
            // regular grid stored row by row, with width points per row.
            double dx = points[1].x - p0.x;
            double dy = points[width].y - p0.y;
            // Clamping keeps ix + 1 and iy + 1 inside the grid, and points beyond an edge take the
            // edge values. For example, width 3, origin 0, spacing 10 and x = 25 give fx =
            // 1.999999 and ix = 1, which blends columns 1 and 2.
            double fx = Math.Max(0, Math.Min(width - 1.000001, (x - p0.x) / dx));
            double fy = Math.Max(0, Math.Min(height - 1.000001, (y - p0.y) / dy));
            int ix = (int)fx, iy = (int)fy;
            fx -= ix;
            fy -= iy;
            var a = points[iy * width + ix];
            var b = points[iy * width + ix + 1];
            var c = points[(iy + 1) * width + ix];
            var d = points[(iy + 1) * width + ix + 1];
            // Bilinear blend of the four surrounding offsets, weighted by the fractions left after
            // taking the whole cell index.
            return new Double2(
                (a.OffsetX * (1 - fx) + b.OffsetX * fx) * (1 - fy) + (c.OffsetX * (1 - fx) + d.OffsetX * fx) * fy,
                (a.OffsetY * (1 - fx) + b.OffsetY * fx) * (1 - fy) + (c.OffsetY * (1 - fx) + d.OffsetY * fx) * fy);
        }
    }
}
