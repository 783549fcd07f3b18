/*
 * Sends typed values through a ColumnDef from value to stored text (AsString), to display text
 * (Format) and back (Parse). Parse must return null for text that does not fit the column's
 * DataType.
 */
using System;
using System.Drawing;
using PellaRa.BridaRa.Models;
using Xunit;

namespace Program.Tests.Models
{
    public class ColumnDefTests
    {
        private static object RoundTrip(ColumnDataType type, object value)
        {
            var def = new ColumnDef { Name = "c", DataType = type };
            return def.Parse(def.Format(def.AsString(value)));
        }

        [Fact]
        public void TypedValuesSurviveStoringAndDisplay()
        {
            Assert.Equal(42, RoundTrip(ColumnDataType.Int, 42));
            // Date1 keeps only the date: the 13:00 input comes back as midnight on the same day.
            Assert.Equal(new DateTime(2023, 5, 17), RoundTrip(ColumnDataType.Date1, new DateTime(2023, 5, 17, 13, 0, 0)));
            var utc = new DateTime(2023, 5, 17, 8, 30, 0, DateTimeKind.Utc);
            // The result is compared after ToUniversalTime, so it may come back as local time as
            // long as it is the same instant.
            Assert.Equal(utc, ((DateTime)RoundTrip(ColumnDataType.UtcDateTime, utc)).ToUniversalTime());
            // Colors are compared by ARGB value, which includes the alpha of 128; Color equality
            // also looks at how the color was made.
            Assert.Equal(Color.FromArgb(128, 1, 2, 3).ToArgb(), ((Color)RoundTrip(ColumnDataType.Color, Color.FromArgb(128, 1, 2, 3))).ToArgb());
        }

        [Fact]
        public void TextOfAnotherTypeParsesToNull()
        {
            Assert.Null(new ColumnDef { DataType = ColumnDataType.Int }.Parse("4x"));
            Assert.Null(new ColumnDef { DataType = ColumnDataType.Date1 }.Parse("no date"));
            // String columns trim the text; no type check applies to them.
            Assert.Equal("text", new ColumnDef { DataType = ColumnDataType.String }.Parse(" text "));
        }
    }
}
