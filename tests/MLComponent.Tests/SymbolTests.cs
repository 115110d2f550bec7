/*
 * Checks the 2D symbol classes by building symbols from ASCII data and asserting pixel sizes from
 * GetDrawingSize and codes from GetSymbolDrawingResult. A result of 0 counts as drawable and any
 * other value as refused, while data that cannot be encoded gives Size.Empty.
 */
using System.Drawing;
using System.Text;
using Telrivia.Designer.Drawing;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    // The 2D symbol drawing check, through the symbol classes and the BCD32 stand-in (stubs/Bcd32).
    public class SymbolTests
    {
        static byte[] Bytes(string sData)
        {
            // Any character outside ASCII would become '?', so the test data stays ASCII.
            return Encoding.ASCII.GetBytes(sData);
        }

        [Fact]
        public void QR_SizeIsModulesTimesCellSize_AndTooMuchDataIsRefused()
        {
            var oSymbol = new QRSymbol(QRSymbol.SymbolTypes.QR2, QRSymbol.ErrorCorrectionLevelTypes.M15,
                QRSymbol.ModeTypes.Auto, Bytes("HELLO WORLD"), null, null);
            // The data fits a version 1 symbol of 21 modules, and 21 × 3 pixels = 63 on each side.
            Assert.Equal(new Size(63, 63), oSymbol.GetDrawingSize(3));
            Assert.Equal(0, oSymbol.GetSymbolDrawingResult(3, 0));

            var oTooLong = new QRSymbol(QRSymbol.SymbolTypes.QR2, QRSymbol.ErrorCorrectionLevelTypes.H30,
                QRSymbol.ModeTypes.Auto, Bytes(new string('a', 5000)), null, null);
            // 5000 bytes exceed the capacity of even the largest QR version at level H, so no size
            // is produced.
            Assert.Equal(Size.Empty, oTooLong.GetDrawingSize(3));
            Assert.NotEqual(0, oTooLong.GetSymbolDrawingResult(3, 0));
        }

        [Fact]
        public void QR_ErrorCorrectionLevelIsTheOneAsked()
        {
            // 25 alphanumeric characters just fill version 1 (21 modules) at level L; 11 need
            // version 2 (25 modules) at level H.
            var oLow = new QRSymbol(QRSymbol.SymbolTypes.QR2, QRSymbol.ErrorCorrectionLevelTypes.L7,
                QRSymbol.ModeTypes.Auto, Bytes("ABCDEFGHIJKLMNOPQRSTUVWXY"), null, null);
            // With a cell size of 1, the pixel size equals the module count.
            Assert.Equal(new Size(21, 21), oLow.GetDrawingSize(1));

            var oHigh = new QRSymbol(QRSymbol.SymbolTypes.QR2, QRSymbol.ErrorCorrectionLevelTypes.H30,
                QRSymbol.ModeTypes.Auto, Bytes("HELLO WORLD"), null, null);
            Assert.Equal(new Size(25, 25), oHigh.GetDrawingSize(1));
        }

        [Fact]
        public void DataMatrix_GS1_FixedSizeWithMargin_AndTooSmallASizeIsRefused()
        {
            // 16x16 cells plus one margin cell on each side, at 2x3 pixels a cell.
            var oSymbol = new DataMatrixSymbol(DataMatrixSymbol.SymbolTypes.GS1DataMatrix, 16, 16, Bytes("0104912345678904"), 0);
            // The width is (16 + 2) × 2 = 36 and the height is (16 + 2) × 3 = 54.
            Assert.Equal(new Size(36, 54), oSymbol.GetDrawingSize(2, 3));

            // A 10x10 symbol holds only 3 data codewords, too few for the 16 digits plus the GS1
            // FNC1.
            var oTooSmall = new DataMatrixSymbol(DataMatrixSymbol.SymbolTypes.GS1DataMatrix, 10, 10, Bytes("0104912345678904"), 0);
            Assert.NotEqual(0, oTooSmall.GetSymbolDrawingResult(2, 3));
        }

        [Fact]
        public void Pdf417_SizeFollowsColumnsModuleWidthAndRowHeight()
        {
            // Two data columns: 17 x (2 + 4) + 1 = 103 modules a row.
            var oSymbol = new Pdf417Symbol(Pdf417Symbol.SymbolTypes.Pdf417, 2, 2, 0, false, false, Bytes("PDF417 TEST DATA"));
            Size oSize = oSymbol.GetDrawingSize(2, 6);
            // 103 modules × 2 pixels = 206.
            Assert.Equal(206, oSize.Width);
            // The number of rows depends on the data, so the test only checks that the height is a
            // whole number of 6-pixel rows.
            Assert.True(oSize.Height > 0 && oSize.Height % 6 == 0);
        }

        [Theory]
        [InlineData(MaxiSymbol.ModeTypes.Standard, "")]
        [InlineData(MaxiSymbol.ModeTypes.DeliveryNumeric, "152382802")]
        public void Maxi_CanBeDrawn(MaxiSymbol.ModeTypes eMode, string sPostCode)
        {
            // Standard mode is given an empty post code, and DeliveryNumeric a nine-digit one.
            var oSymbol = new MaxiSymbol(eMode, Bytes(sPostCode), 1, 840, Bytes("MAXICODE TEST"));
            Assert.Equal(0, oSymbol.GetSymbolDrawingResult());
        }

        [Fact]
        public void GS1Composite_ExpandedStacked_CanBeDrawn()
        {
            var oSymbol = new GS1CompositeSymbol(GS1CompositeSymbol.SymbolTypes.GS1DatabarExpandedStacked, 4,
                Bytes("0104912345678904|10ABC123"));
            Assert.Equal(0, oSymbol.GetSymbolDrawingResult(2, 10));
        }
    }
}
