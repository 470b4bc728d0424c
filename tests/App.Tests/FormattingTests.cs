using Xunit;

namespace App.Tests
{
    public class FormattingTests
    {
        [Fact]
        public void SizeTakesTheLargestBinaryUnitAndTheAskedDecimals()
        {
            Assert.Equal("1.50Suff_Mega", SizeFormatter.FormatSize(1572864L, 2, SizeUnit.AUTO, true));
            Assert.Equal("1023.00Suff_Byte", SizeFormatter.FormatSize(1023, 2, SizeUnit.AUTO, true));
            Assert.Equal("2.0Suff_Tera", SizeFormatter.FormatSize(2.0 * 1024 * 1024 * 1024 * 1024, 1, SizeUnit.AUTO, true));
            // A fixed unit is kept even below 1; plain bytes never show decimals.
            Assert.Equal("0.50Suff_Giga", SizeFormatter.FormatSize(512L * 1024 * 1024, 2, SizeUnit.GIGA, true));
            Assert.Equal("1536Suff_Byte", SizeFormatter.FormatSize(1536, 2, SizeUnit.BYTE, true));
            // Without the unit text, and rounded half away from zero.
            Assert.Equal("1.5", SizeFormatter.FormatSize(1536, 1, SizeUnit.KILO, false));
            Assert.Equal("1.01", SizeFormatter.FormatSize(1034, 2, SizeUnit.KILO, false));
        }

        [Fact]
        public void UnreadableSizeGivesNothing()
        {
            Assert.Equal(string.Empty, SizeFormatter.FormatSize("abc", 2, SizeUnit.AUTO, true));
            Assert.Equal(string.Empty, SizeFormatter.FormatSize(double.NaN, 2, SizeUnit.AUTO, true));
            Assert.Equal("SF_Time_NaV", SizeFormatter.FormatPlain(double.PositiveInfinity, 1));
        }
    }
}
