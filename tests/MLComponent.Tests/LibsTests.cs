/*
 * Checks the check-digit functions against fixed inputs and expected digits, the CSV reader's
 * handling of quotes and embedded line breaks, and the print history log. The log test checks that
 * a header and its data form one line and that writes after Close are dropped. The history test
 * sets the current culture and writes to a new temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Telrivia.Barcode.Data;
using TELRIVIA.MLV5;
using TELRIVIA.MLV5.Common.Print;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    public class CheckDigitTests
    {
        [Theory]
        [InlineData("Mod10W3", "12345678", "4")]
        [InlineData("Mod11W3", "123456789012", "7")]
        [InlineData("UpcE", "123456", "5")]
        [InlineData("Mod43", "ABC-123", "W")]
        [InlineData("Mod16", "10003450002722", "6")]
        [InlineData("7DR", "01234567", "5")]
        [InlineData("7DSR", "0123456", "3")]
        [InlineData("9DR", "1234567", "1")]
        [InlineData("9DSR", "0123456", "6")]
        [InlineData("Price", "1234", "9")]
        public void Calculate_GivesTheDocumentedCheckDigit(string sKind, string sData, string sExpected)
        {
            // Each kind maps to a method group with the same string-in, string-out shape, so one
            // theory covers every calculator.
            var oCalculators = new Dictionary<string, Func<string, string>>
            {
                { "Mod10W3", CheckDigit.CalculateModulus10Weight3 },
                { "Mod11W3", CheckDigit.CalculateModulus11Weight3 },
                { "UpcE", CheckDigit.CalculateModulus10Weight3ForUpcE },
                { "Mod43", CheckDigit.CalculateModulus43 },
                { "Mod16", CheckDigit.CalculateModulus16 },
                { "7DR", CheckDigit.CalculateCheck7DR },
                { "7DSR", CheckDigit.CalculateCheck7DSR },
                { "9DR", CheckDigit.CalculateCheck9DR },
                { "9DSR", CheckDigit.CalculateCheck9DSR },
                { "Price", CheckDigit.CalculatePrice },
            };
            // Example for Mod10W3: weighting 12345678 with 3 and 1 alternately from the right
            // gives 24+7+18+5+12+3+6+1 = 76, and 10 minus 6 gives the expected 4.
            Assert.Equal(sExpected, oCalculators[sKind](sData));
        }

        [Fact]
        public void CalculateQRParity_XorsTheBytesAsHex()
        {
            // 0x41 XOR 0x42 is 0x03, and XOR 0x43 gives 0x40, written as the two hex digits "40".
            Assert.Equal("40", CheckDigit.CalculateQRParity("ABC", Encoding.ASCII));
        }

        [Fact]
        public void Calculate_RefusesWrongInput()
        {
            // Five digits are refused for UPC-E with ArgumentOutOfRangeException; the valid case
            // above uses six.
            Assert.Throws<ArgumentOutOfRangeException>(() => CheckDigit.CalculateModulus10Weight3ForUpcE("12345"));
            // Lower-case letters are outside the modulus 43 character set, and the calculation
            // throws KeyNotFoundException for them.
            Assert.Throws<KeyNotFoundException>(() => CheckDigit.CalculateModulus43("abc"));
        }
    }

    public class CustomStreamReaderTests
    {
        /// <summary>
        /// Reads records until EndOfData or until ReadFields returns null, whichever comes first.
        /// </summary>
        static List<string[]> ReadAll(string sText)
        {
            var oRecords = new List<string[]>();
            using (var oReader = new CustomStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(sText)), Encoding.UTF8))
            {
                while (!oReader.EndOfData)
                {
                    string[] sFields = oReader.ReadFields();
                    if (sFields == null) break;
                    oRecords.Add(sFields);
                }
            }
            return oRecords;
        }

        [Fact]
        public void ReadFields_SplitsQuotedFields()
        {
            // The first record has a quoted comma and doubled quotes; the second keeps a CRLF
            // inside its quoted field, so the input has two records, not three.
            var oRecords = ReadAll("a,\"b,c\",\"say \"\"hi\"\"\"\r\n\"x\r\ny\",z\r\n");
            Assert.Equal(2, oRecords.Count);
            Assert.Equal(new[] { "a", "b,c", "say \"hi\"" }, oRecords[0]);
            Assert.Equal(new[] { "x\r\ny", "z" }, oRecords[1]);
        }

        [Fact]
        public void ReadFields_UnterminatedQuoteIsAFormatError()
        {
            // The quote opened before b is never closed, so the reader reaches the end of the data
            // inside a field and throws FileFormatException.
            Assert.Throws<FileFormatException>(() => ReadAll("a,\"b\r\nc\r\n"));
        }
    }

    public class PrintHistoryTests
    {
        [Fact]
        public void History_WritesHeaderAndDataOnOneLine_AndNothingAfterClose()
        {
            // The invariant culture fixes the header date to MM/dd/yyyy, which is what the
            // assertion at the end compares.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The GUID folder does not exist yet, so a successful Open shows that the log's folder
            // is created.
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "history.log");
            var oHistory = new PrintHistory(sPath);
            Assert.True(oHistory.Open(out string sError), sError);
            oHistory.WriteHeader("Label", 3, new DateTime(2026, 1, 2));
            oHistory.WriteData(new[] { "A", "B" });
            oHistory.Close();
            // Called after Close; the single line read back shows these writes leave nothing in
            // the file.
            oHistory.WriteHeader("Late", 1, DateTime.Now);
            oHistory.WriteData(new[] { "C" });

            // The log is read as UTF-16 (Encoding.Unicode).
            string[] sLines = System.IO.File.ReadAllLines(sPath, Encoding.Unicode);
            Assert.Single(sLines);
            string[] sFields = sLines[0].Split('\t');
            // Only fields 2 to 6 are compared: the header's name, count and date, then the data
            // fields in order; fields 0 and 1 are not checked.
            Assert.Equal(new[] { "Label", "3", "01/02/2026", "A", "B" }, new[] { sFields[2], sFields[3], sFields[4], sFields[5], sFields[6] });
        }
    }
}
