/*
 * Checks that the 2D and 3D vector types write their components space-separated in invariant form
 * whatever the current culture. It also checks that this text parses back to equal values, and
 * that malformed input is rejected with ArgumentException.
 */
using System;
using System.Globalization;
using RalsaRo.Geometry2D;
using RalsaRo.Geometry3D;
using Xunit;

namespace RalsaRo.Tests
{
    public class GeometryTextTests
    {
        /// <summary>
        /// Each row holds a value, its expected text and the parser that should read the text back
        /// to that value; 1e-7 is expected in exponent form, 1E-07.
        /// </summary>
        public static TheoryData<object, string, Func<string, object>> Forms => new TheoryData<object, string, Func<string, object>>
        {
            { new Double2(1.5, -2), "1.5 -2", s => Double2.Parse(s) },
            { new Float2(0.25f, 3), "0.25 3", s => Float2.Parse(s) },
            { new Double3(1.5, -2, 1e-7), "1.5 -2 1E-07", s => Double3.Parse(s) },
            { new Float3(0.25f, 3, -1), "0.25 3 -1", s => Float3.Parse(s) },
            { new Double4(1, 2, 3, 4.5), "1 2 3 4.5", s => Double4.Parse(s) },
        };

        [Theory]
        [MemberData(nameof(Forms))]
        public void TextFormIsInvariantAndParsesBack(object value, string text, Func<string, object> parse)
        {
            var culture = CultureInfo.CurrentCulture;
            // Danish culture uses a comma as its decimal separator, so "1.5" in the output shows
            // that formatting ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                Assert.Equal(text, value.ToString());
                Assert.Equal(value, parse(text));
            }
            finally
            {
                // Restored in finally, so a failing assertion does not leave the culture changed
                // for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ThreeComponentFormsAlsoTakeCommasAndTabs()
        {
            // Three-component parsers take commas and tabs as separators as well as spaces.
            Assert.Equal(new Double3(1, 2, 3), Double3.Parse("1,2\t3"));
            Assert.Equal(new Float3(1, 2, 3), Float3.Parse("1,2,3"));
        }

        [Theory]
        [InlineData("1")]
        [InlineData("1,5")]
        [InlineData("a b")]
        public void Double2RejectsWhatIsNotTwoNumbersWithASpace(string text)
        {
            // A single number, a comma-separated pair and non-numbers are all rejected, and the
            // message names the type.
            var e = Assert.Throws<ArgumentException>(() => Double2.Parse(text));
            Assert.Contains("Double2", e.Message);
        }

        [Theory]
        [InlineData("1 2")]
        [InlineData("1 2 x")]
        public void Double3RejectsTooFewOrBadNumbers(string text)
        {
            // Two numbers are too few, and a non-number among three fails too.
            Assert.Throws<ArgumentException>(() => Double3.Parse(text));
        }
    }
}
