/*
 * Checks the site GIS mapping helper in both directions: a projected UTM set-up built from an EPSG
 * code plus offsets, a round trip through three codes, and a manual mapping anchored at one
 * latitude/longitude with no coordinate system.
 */
using RalsaRo.Util;
using Xunit;

namespace RalsaRo.Tests
{
    public class GisTransformTests
    {
        static GisTransformHelper Helper(string code)
        {
            return new GisTransformHelper("<Site><GISMapping XMLVersion=\"2\" coordinateSystemCode=\"" + code + "\" coordinateSystemID=\"null\" offsetX=\"500000\" offsetY=\"4982950\" /></Site>", null);
        }

        [Fact]
        public void UtmNorthingOnTheCentralMeridianIsTheScaledMeridianArc()
        {
            // Zone 32's central meridian is 9°E, so the easting equals offsetX and X is 0; the
            // northing at 45°N lies about 0.4 past offsetY, and the expected -0.400 shows world Z
            // running opposite to northing.
            var world = Helper("EPSG:32632").LatLongToWorld(45, 9);
            Assert.Equal(0, world.X, 3);
            Assert.Equal(-0.400, world.Z, 2);
        }

        [Theory]
        [InlineData("EPSG:32632", 55.6761, 12.5683)]
        [InlineData("EPSG:25832", 56.1629, 10.2039)]
        [InlineData("EPSG:32733", -33.9249, 18.4241)]
        public void WorldAndLatLongRoundTrip(string code, double lat, double lon)
        {
            var helper = Helper(code);
            var latLong = helper.WorldToLatLong(helper.LatLongToWorld(lat, lon));
            Assert.Equal(lat, latLong.X, 7);
            Assert.Equal(lon, latLong.Y, 7);
        }

        [Fact]
        public void ManualMappingWithoutACoordinateSystemRoundTrips()
        {
            var helper = new GisTransformHelper("<Site><GISMapping XMLVersion=\"2\" lat=\"55\" long=\"12\" worldX=\"100\" worldZ=\"-50\" north=\"0.3\" coordinateSystemCode=\"null\" /></Site>", null);
            // The anchor point must map straight onto worldX and worldZ; the second point checks
            // the inverse away from the anchor.
            var origo = helper.LatLongToWorld(55, 12);
            Assert.Equal(100, origo.X, 9);
            Assert.Equal(-50, origo.Z, 9);
            var latLong = helper.WorldToLatLong(helper.LatLongToWorld(55.001, 12.002));
            Assert.Equal(55.001, latLong.X, 9);
            Assert.Equal(12.002, latLong.Y, 9);
        }
    }
}
