/*
 * Checks GS1.Parse on the two input forms it accepts. One is the raw element string, where the GS
 * control character (0x1D) ends a variable-length field. The other is the human-readable form,
 * with application identifiers in parentheses. Parsed values are read by AI constants or by code
 * strings, and ToString gives the parenthesised form. TryParse and Parse reject the same inputs:
 * TryParse returns false with null, while Parse throws an ArgumentException whose message names
 * the reason.
 */
using System;
using BraroLin.DraleRa.NetworkConnector.Util;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class GS1Tests
    {
        const char GS = '\x1D';

        [Fact]
        public void ParsesRawMarkingCodeWithSeparators()
        {
            // 01 takes 14 fixed digits, 21 runs up to the first GS, and 91 and 92 are each ended
            // by the next GS or the end of input.
            var gs1 = GS1.Parse("0104601234567890215abcdEFG" + GS + "91EE07" + GS + "92dGVzdHNpZ25hdHVyZQ==");

            Assert.Equal("04601234567890", gs1[AI.Gtin]);
            Assert.Equal("5abcdEFG", gs1[AI.SerialNumber]);
            Assert.Equal("EE07", gs1["91"]);
            Assert.Equal("dGVzdHNpZ25hdHVyZQ==", gs1["92"]);
            Assert.Equal("(01)04601234567890(21)5abcdEFG(91)EE07(92)dGVzdHNpZ25hdHVyZQ==", gs1.ToString());
        }

        [Fact]
        public void ParsesHriAndExtraDigit()
        {
            var gs1 = GS1.Parse("(01)04601234567890(3103)001250(10)LOT1");

            Assert.Equal("001250", gs1["3103"]);
            // For 3103 the fourth digit gives the decimal position, so 001250 carries 3 decimals.
            Assert.Equal(3, System.Linq.Enumerable.Single(gs1, e => e.AICode == "3103").DecimalPosition);
            Assert.Equal("LOT1", gs1[AI.Batch]);
        }

        [Fact]
        public void Parse2StringKeepsGtinAndSerial()
        {
            // Parse2String keeps only 01 and 21, in raw form, dropping the 17 of the first input
            // and the unknown field after GS in the second.
            Assert.Equal("010460123456789021SER", GS1.Parse2String("(01)04601234567890(17)251231(21)SER"));
            Assert.Equal("010460123456789021SER", GS1.Parse2String("010460123456789021SER" + GS + "ZZ1"));
        }

        [Fact]
        public void RemovalThroughIndexerShowsInText()
        {
            var gs1 = GS1.Parse("(01)04601234567890(10)LOT1");
            Assert.Equal("(01)04601234567890(10)LOT1", gs1.ToString());
            // Setting an AI to null removes its element, not just its value.
            gs1[AI.Batch] = null;
            Assert.Equal("(01)04601234567890", gs1.ToString());
        }

        [Theory]
        [InlineData("0104601234567890310", "дополнительная цифра")]
        [InlineData("0104601234\u001D67890", "разделитель")]
        [InlineData("ABCDEF", "не содержит предопределённых AI")]
        [InlineData("01046012345", "Недостаточная длина")]
        public void ReportsParseErrors(string barcode, string message)
        {
            // In order the inputs are: a 310 AI missing its extra digit, a GS inside the
            // fixed-length GTIN, no known AI, and a GTIN cut short.
            Assert.False(GS1.TryParse(barcode, out GS1 gs1));
            Assert.Null(gs1);
            var ex = Assert.Throws<ArgumentException>(() => GS1.Parse(barcode));
            Assert.Contains(message, ex.Message);
        }
    }
}
