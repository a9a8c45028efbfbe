/*
 * Round-trips sample objects through the Flex-compatible XML serializer and pins down its wire
 * forms: scalars as attributes, lists of numbers as one space-separated attribute, string arrays
 * and objects as child elements, and special text for nulls, enums, dates and byte arrays.
 * Deserialization also checks that members lacking DataMember are required, that enum text is read
 * by name before number, and that parse failures name the member path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using RalsaRo.Geometry3D;
using RalsaRo.Xml;
using Xunit;

namespace RalsaRo.Tests
{
    /// <summary>
    /// No member has value 0, so a default Colour is written and read as the bare number.
    /// </summary>
    public enum Colour { Red = 1, Green = 2 }

    public class Inner
    {
        public string Name { get; set; }
        /// <summary>
        /// A field, not a property, so fields are serialized too.
        /// </summary>
        public int Count;
    }

    public class Sample
    {
        public string Text { get; set; }
        public string NullText { get; set; }
        public int? Int { get; set; }
        public int? NullInt { get; set; }
        public double? NullDouble { get; set; }
        public float Float { get; set; }
        public bool Flag { get; set; }
        public Colour Colour { get; set; }
        public DateTime When { get; set; }
        public DateTime? NoWhen { get; set; }
        public Guid Id { get; set; }
        public Double3 Position { get; set; }
        public Double4x4 Transform { get; set; }
        public byte[] Data { get; set; }
        public byte[] Empty { get; set; }
        public List<int> Numbers { get; set; }
        public string[] Names { get; set; }
        public List<Inner> Items { get; set; }
        public Inner Child { get; set; }
        public Inner NoChild { get; set; }
    }

    public class WithOptional
    {
        public int Required { get; set; }
        /// <summary>
        /// The DataMember attribute makes this member optional: when its attribute is absent the
        /// initializer's value stays.
        /// </summary>
        [DataMember] public string Optional { get; set; } = "kept";
    }

    public class EnumHolder
    {
        public Colour Colour;
    }

    public class SerializerTests
    {
        readonly Serializer serializer = new FlexCompatibleSerializer();

        [Fact]
        public void RoundTripKeepsEveryKindOfMember()
        {
            var sample = new Sample
            {
                Text = "héllo <&>", Int = 7, Float = 0.5f, Flag = true, Colour = Colour.Green,
                When = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), Id = Guid.NewGuid(),
                Position = new Double3(1.5, -2, 3), Transform = Double4x4.Identity,
                Data = new byte[] { 1, 2, 3 }, Empty = new byte[0], Numbers = new List<int> { 1, 2, 3 },
                Names = new[] { "a", "b" }, Items = new List<Inner> { new Inner { Name = "x", Count = 1 } },
                Child = new Inner { Name = "c", Count = 2 }
            };

            // Reparsing the text makes the round trip go through the string form, not the live
            // element.
            var xml = XElement.Parse(serializer.Serialize(sample, "Sample").ToString());
            var back = serializer.Deserialize<Sample>(xml);

            Assert.Equal(sample.Text, back.Text);
            Assert.Equal(7, back.Int);
            Assert.Equal(0.5f, back.Float);
            Assert.True(back.Flag);
            Assert.Equal(Colour.Green, back.Colour);
            Assert.Equal(sample.When, back.When);
            Assert.Equal(sample.Id, back.Id);
            Assert.Equal(sample.Position, back.Position);
            Assert.Equal(sample.Transform.ToString(), back.Transform.ToString());
            Assert.Equal(sample.Data, back.Data);
            Assert.Empty(back.Empty);
            Assert.Equal(sample.Numbers, back.Numbers);
            Assert.Equal(sample.Names, back.Names);
            Assert.Equal("x", Assert.Single(back.Items).Name);
            Assert.Equal(2, back.Child.Count);
            Assert.Null(back.NoChild);
        }

        [Fact]
        public void FlexFormsNullsEnumsDatesAndLists()
        {
            // Only When, Empty, Numbers and Names are set; everything else shows the form written
            // for null or default.
            var xml = serializer.Serialize(new Sample { When = new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc), Empty = new byte[0], Numbers = new List<int> { 1, 2 }, Names = new[] { "a" } }, "Sample");

            Assert.Equal("", xml.Attribute("NullText").Value);
            Assert.Equal("0", xml.Attribute("NullInt").Value);
            Assert.Equal("NaN", xml.Attribute("NullDouble").Value);
            // Enum as number:name; 0 has no name, giving 0:0.
            Assert.Equal("0:0", xml.Attribute("Colour").Value);
            // Dates as milliseconds since the Unix epoch: one second after it is 1000.
            Assert.Equal("1000", xml.Attribute("When").Value);
            Assert.Equal("0", xml.Attribute("NoWhen").Value);
            Assert.Equal("", xml.Attribute("Data").Value);
            // A null byte array becomes an empty string, while an empty one is written as ===, so
            // the two stay apart.
            Assert.Equal("===", xml.Attribute("Empty").Value);
            Assert.Equal("1 2", xml.Attribute("Numbers").Value);
            Assert.Equal("a", xml.Element("Names").Element("Element").Attribute("value").Value);
            // A null object member becomes a child element flagged nil.
            Assert.Equal("true", xml.Element("NoChild").Attribute("nil").Value);

            // On the way back, 0 and NaN read as null for nullable numbers, 0 for a nullable date
            // and an empty string for a byte array, while null text comes back empty rather than
            // null.
            var back = serializer.Deserialize<Sample>(xml);
            Assert.Equal("", back.NullText);
            Assert.Null(back.NullInt);
            Assert.Null(back.NullDouble);
            Assert.Null(back.NoWhen);
            Assert.Null(back.Data);
        }

        /// <summary>
        /// 2:Green matches by name, green shows names match regardless of case, 1:Unknown falls
        /// back to the number, and empty text gives 0.
        /// </summary>
        [Theory]
        [InlineData("2:Green", Colour.Green)]
        [InlineData("green", Colour.Green)]
        [InlineData("1:Unknown", Colour.Red)]
        [InlineData("", (Colour)0)]
        public void EnumsReadByNameThenNumber(string text, Colour expected)
        {
            var holder = serializer.Deserialize<EnumHolder>(new XElement("E", new XAttribute("Colour", text)));
            Assert.Equal(expected, holder.Colour);
        }

        [Fact]
        public void MissingRequiredMemberThrowsAndDataMemberIsOptional()
        {
            // Required has no DataMember, so leaving it out throws, with the member name as
            // message.
            var e = Assert.Throws<Serializer.ArgumentMissingException>(() => serializer.Deserialize<WithOptional>(new XElement("W")));
            Assert.Equal("Required", e.Message);

            var w = serializer.Deserialize<WithOptional>(new XElement("W", new XAttribute("Required", "3")));
            Assert.Equal(3, w.Required);
            Assert.Equal("kept", w.Optional);
        }

        [Fact]
        public void UnparsableNumberNamesItsPath()
        {
            var xml = new XElement("R", new XElement("Value", new XAttribute("Required", "x")));
            // The unparsable x sits on Required inside Value; the message starts with that dotted
            // path.
            var e = Assert.Throws<Serializer.ArgumentParsingException>(() => serializer.GetValue(typeof(WithOptional), "Value", Serializer.GetDBNull(), xml, "Response"));
            Assert.StartsWith("Value.Required", e.Message);
        }
    }
}
