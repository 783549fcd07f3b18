/*
 * Checks how PlateType numbers wells. Indexes run row by row, twelve to a row. A name is the row
 * letter plus a two-digit column. A location has the column in X and the row in Y. Positions off
 * the plate throw ArgumentOutOfRangeException.
 */
using System;
using PellaRa.BridaRa.Models;
using Xunit;

namespace Program.Tests.Models
{
    public class PlateTypeTests
    {
        [Theory]
        [InlineData(0, "A01", 0, 0)]
        [InlineData(13, "B02", 1, 1)]
        [InlineData(95, "H12", 11, 7)]
        public void NinetySixWellIndexesMapToNamesAndLocations(int index, string name, int column, int row)
        {
            var type = PlateType.Pt96;
            Assert.Equal(name, type.GetWellName(index));
            var location = type.GetWellLocation(index);
            Assert.Equal(column, location.X);
            Assert.Equal(row, location.Y);
            Assert.Equal(index, type.GetWellIndex(column, row));
        }

        [Fact]
        public void FortyEightWellPlateHasFourRowsOfTwelve()
        {
            var plate = new Plate(PlateType.Pt48);
            Assert.Equal(48, plate.Wells.Count);
            // Four rows of 12: index 47 is row 3 ("D"), column 11 ("12").
            Assert.Equal("D12", plate.Wells[47].Name);
            Assert.Equal("B01", plate.GetWellName(12));
            Assert.False(plate.PlateType.AreEqual(PlateType.Pt96));
            Assert.True(plate.PlateType.AreEqual(PlateType.Pt48));
        }

        [Fact]
        public void PositionsOffThePlateAreRefused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => PlateType.Pt48.GetWellName(48));
            // Columns run 0-11, so column 12 is off the plate even in row 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => PlateType.Pt96.GetWellIndex(12, 0));
        }
    }
}
