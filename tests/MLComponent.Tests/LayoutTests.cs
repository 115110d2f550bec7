/*
 * Tests the layout file library and the types around it. LayoutFileTests writes an MLFile with
 * XmlSerializer and reads it back through OpenMLFile, LoadMLFile and CloseMLFile, and finds the
 * bundled QRSample layout. MemoryMappedStreamControllerTests writes CSV records into a
 * memory-mapped file that has to be replaced as it fills, then reads them back.
 * PrinterManagerTests loads the GENERIC-203 definitions and checks Symbol's hex byte ranges.
 * DesignObjectSymbolTests turns design objects into drawing symbols. SampleLayoutPath is internal
 * because the DRV and USB tests use it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Printer.Data;
using Xunit;
using Library = TELRIVIA.MLV5.Common.File.Library;

namespace TELRIVIA.MLComponent.Tests
{
    public class LayoutFileTests
    {
        /// <summary>
        /// Opens the file for reading and fails the test with the library's error text if no stream
        /// comes back. The finally block closes the stream even when LoadMLFile throws. The result
        /// is null when the content is not a layout.
        /// </summary>
        static MLFile Load(string sPath)
        {
            FileStream oStream = Library.OpenMLFile(sPath, EnumOpenMode.Refer, out string sError);
            Assert.True(oStream != null, sError);
            try
            {
                return Library.LoadMLFile(oStream, out sError);
            }
            finally
            {
                Library.CloseMLFile(oStream);
            }
        }

        /// <summary>
        /// Walks up from the folder holding the test binaries until
        /// examples/layouts/QRSample.mllayx exists beside it, so the path works whatever the depth
        /// of the build output.
        /// </summary>
        internal static string SampleLayoutPath()
        {
            DirectoryInfo oFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!System.IO.File.Exists(Path.Combine(oFolder.FullName, "examples", "layouts", "QRSample.mllayx")))
            {
                oFolder = oFolder.Parent;
            }
            return Path.Combine(oFolder.FullName, "examples", "layouts", "QRSample.mllayx");
        }

        [Fact]
        public void Layout_WithControlCharactersInData_RoundTrips()
        {
            // Creator MLV6 and MLFileVersion 9 are the values the version checks at the end test
            // against.
            MLFile oLayout = new MLFile() { CreatorProductName = "MLV6", MLFileVersion = 9 };
            oLayout.DesignObjects.Add(new TwoDimensionCode()
            {
                Name = "DM",
                TwoDimensionCodeType = EnumSymbolTypes.Gs1_DataMatrix,
                TwoDimensionCodeSettings = new GS1DataMatrixSettings() { CellSizeH = 5 },
                PasteData = "\u000701049123456789043\u0005"
            });
            // PasteData holds the control characters BEL and ENQ, which XML 1.0 does not allow.
            // With CheckCharacters off, the writer accepts them instead of throwing.
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mllayx");
            using (XmlWriter oWriter = XmlWriter.Create(sPath, new XmlWriterSettings() { CheckCharacters = false }))
            {
                new XmlSerializer(typeof(MLFile)).Serialize(oWriter, oLayout);
            }

            // Reading the file back shows that the loader accepts these characters and returns
            // them unchanged in PasteData.
            MLFile oLoaded = Load(sPath);

            TwoDimensionCode oCode = Assert.IsType<TwoDimensionCode>(Assert.Single(oLoaded.DesignObjects));
            Assert.Equal("\u000701049123456789043\u0005", oCode.PasteData);
            Assert.Equal(5, Assert.IsType<GS1DataMatrixSettings>(oCode.TwoDimensionCodeSettings).CellSizeH);
            Assert.Equal(EnumMLPFileType.Layout, oLoaded.FileType);
            // The written version must pass the check for at least 9 in MLV6 format, and the same
            // file must not count as an MLV5 layout.
            Assert.True(oLoaded.IsFileVersionAtLeast(9, EnumMLFileFormat.MLV6, true));
            Assert.False(oLoaded.IsMLV5Layout());
        }

        [Fact]
        public void LoadMLFile_ReturnsNullWithTheReason_ForAFileThatIsNoLayout()
        {
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mllayx");
            // The file is well-formed XML whose root is not an MLFile, so OpenMLFile succeeds and
            // only LoadMLFile fails.
            System.IO.File.WriteAllText(sPath, "<Other />");

            FileStream oStream = Library.OpenMLFile(sPath, EnumOpenMode.Refer, out string sError);
            // LoadMLFile reports this with null and a non-empty error rather than an exception,
            // and the stream is still closed afterwards.
            Assert.Null(Library.LoadMLFile(oStream, out sError));
            Library.CloseMLFile(oStream);
            Assert.NotEmpty(sError);
            // A path that does not exist fails earlier, at OpenMLFile, also with null and a
            // message.
            Assert.Null(Library.OpenMLFile(sPath + ".missing", EnumOpenMode.Refer, out sError));
            Assert.NotEmpty(sError);
        }

        [Fact]
        public void PrintFieldInfos_OfTheSampleLayout_PutsThePrintNumberColumnInInputOrder()
        {
            MLFile oLayout = Load(SampleLayoutPath());

            // Fields maps each input object's ObjectID to its column index in the print data.
            PrintFieldInfos oInfos = PrintFieldInfos.Create(oLayout.InputSettings.InputObjects);

            var oPrintNumber = oLayout.InputSettings.InputObjects.GetPrintNumberObject();
            Assert.Equal("Qty", oPrintNumber.Name);
            // The print-number column Qty is index 0 and Code is index 1, matching print data such
            // as "2\t12345678", where the quantity comes first.
            Assert.Equal(0, oInfos.Fields[oPrintNumber.ObjectID]);
            Assert.Equal(1, oInfos.Fields[oLayout.InputSettings.InputObjects.Single(o => o.Name == "Code").ObjectID]);
            // ParseFieldInfos reads the field infos built from the same input objects and gives
            // the two counts compared on the next line; the sample expects 2 and 0.
            TELRIVIA.MLV5.Common.Input.Library.ParseFieldInfos(TELRIVIA.MLV5.Common.Input.Library.CreateInputDataFieldInfos(oLayout.InputSettings.InputObjects), out int nHeader, out int nRow);
            Assert.Equal(new[] { 2, 0 }, new[] { nHeader, nRow });
            // The sample's first design object is a QR code with Model 2 settings, the same symbol
            // the output tests build on.
            Assert.IsType<QRModelTwoSettings>(((TwoDimensionCode)oLayout.DesignObjects[0]).TwoDimensionCodeSettings);
        }
    }

    public class MemoryMappedStreamControllerTests
    {
        [Fact]
        public void Records_WithLineBreaksAndQuotes_SurviveAMapThatGrows()
        {
            var oWritten = new List<string[]>();
            // The map starts at 4096 bytes. A hundred records, each one byte longer than the last,
            // overflow it, so WriteLine has to replace the map.
            MemoryMappedFile oFile = MemoryMappedFile.CreateNew(Path.GetRandomFileName(), 4096);
            // Kept only to check below that the map was replaced.
            MemoryMappedFile oFirstFile = oFile;
            MemoryMappedViewStream oStream = oFile.CreateViewStream();
            for (int i = 0; i < 100; i++)
            {
                // Only the last field needs quoting: it holds CRLF, double quotes, a comma and a
                // trailing space, and it grows by one 'x' per record.
                string[] aFields = { "1", i.ToString(), "2", "False", "line1\r\nline2 \"q\", " + new string('x', i) };
                oWritten.Add(aFields);
                // The file and the stream are passed by ref because WriteLine can swap in a larger
                // map and a new view; later writes and the reader must use the ones it leaves
                // behind.
                MemoryMappedStreamController.WriteLine(ref oFile, ref oStream, TELRIVIA.MLV5.LibString.MakeSeparatorText(aFields, ',', '"', true, true));
            }
            oStream.Dispose();
            // Proves that the growth path ran at least once.
            Assert.NotSame(oFirstFile, oFile);

            var oRead = new List<string[]>();
            // A fresh view over the current map; the write view was disposed above.
            using (MemoryMappedViewStream oReader = oFile.CreateViewStream())
            {
                // The view spans the whole map, which is larger than the written data, so
                // EndOfData, not the stream's length, ends the loop.
                while (!MemoryMappedStreamController.EndOfData(oReader))
                {
                    oRead.Add(MemoryMappedStreamController.ReadFields(oReader));
                }
            }
            oFile.Dispose();
            // Compares the records one by one, field by field, including the embedded CRLF and
            // quotes.
            Assert.Equal(oWritten, oRead);
        }
    }

    public class PrinterManagerTests
    {
        [Fact]
        public void Printers_FindsTheModelOfTheLayout_AndNothingForAnUnknownName()
        {
            // These static settings are set before the PrinterManager is created; OutputTests sets
            // the same two values before loading its printer.
            ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLComponent;
            ManagerBase.m_oMLComponentAssembly = typeof(PrinterManager).Assembly;
            PrinterManager oManager = new PrinterManager();
            // Initialize reports failure through its return value, and its error text becomes the
            // assertion message.
            Assert.True(oManager.Initialize(out string sError), sError);

            // The indexer gives null for an unknown model name rather than throwing, as checked
            // below.
            Printer oPrinter = oManager.Printers["GENERIC-203"];

            Assert.NotNull(oPrinter);
            // The codepage name is compared without regard to case.
            Assert.Equal("shift_jis", oPrinter.BasicInfo.Codepage, StringComparer.OrdinalIgnoreCase);
            Assert.Contains(oPrinter.PrinterInfo.SupportSymbols, o => o.Type == EnumSymbolTypes.QrCode_Model2);
            Assert.Contains(oPrinter.PrinterInfo.SymbolCommand.Commands, o => o.Key == EnumSymbolTypes.QrCode_Model2.ToString());
            Assert.False(string.IsNullOrEmpty(oPrinter.PrinterInfo.MLComponent.CutCommand));
            Assert.Null(oManager.Printers["NO-SUCH-MODEL"]);
            // The model's driver name counts as the vendor's printer driver, yet
            // HasEnablePrinterDriver reports no usable driver under that name here.
            Assert.True(oManager.IsTelriviaPrinterDriver(oPrinter.BasicInfo.DriverName));
            Assert.False(oManager.HasEnablePrinterDriver(oPrinter.BasicInfo.DriverName));
        }

        [Fact]
        public void Symbol_ChecksEachByteAgainstItsHexRanges()
        {
            // Ranges are comma-separated hex bytes or hex from-to pairs: CharRange allows 0x07 and
            // the ASCII digits 0x30-0x39, and CharRange2 allows 0x20-0x7E.
            Symbol oSymbol = new Symbol() { CharRange = "07,30-39", CharRange2 = "20-7E" };

            // Every byte must fall in a range: BEL followed by digits passes.
            Assert.True(oSymbol.InCharRange(Encoding.ASCII.GetBytes("\u00070104912345678904"), EnumCode128Types.Default));
            // 'A' (0x41) lies outside both 07 and 30-39, so the whole input fails.
            Assert.False(oSymbol.InCharRange(Encoding.ASCII.GetBytes("01A"), EnumCode128Types.Default));
            // Null data counts as in range.
            Assert.True(oSymbol.InCharRange(null, EnumCode128Types.Default));
            // 0x1F lies just below 20-7E.
            Assert.False(oSymbol.InCharRange2(new byte[] { 0x1F }));
        }
    }

    public class DesignObjectSymbolTests
    {
        [Fact]
        public void GetSymbol_MapsTheSettings_AndSplitsSecurityQRDataAtTheSeparator()
        {
            // Error correction level H becomes the drawing symbol's H30.
            TwoDimensionCode oCode = new TwoDimensionCode() { TwoDimensionCodeSettings = new QRModelTwoSettings() { ErrorCorrectionLevel = EnumQRErrorCorrectionLevel.H } };
            var oQR = Assert.IsType<Telrivia.Designer.Drawing.QRSymbol>(oCode.GetSymbol(Encoding.ASCII.GetBytes("A"), null, false));
            Assert.Equal(Telrivia.Designer.Drawing.QRSymbol.ErrorCorrectionLevelTypes.H30, oQR.ErrorCorrectionLevel);

            // For Security QR the data is split at the separator "|": the part before it goes to
            // EncryptionData and the part after it to Data.
            oCode.TwoDimensionCodeSettings = new SecurityQRSettings() { SeparatorSymbol = "|", EncryptionKey = "KEY" };
            var oSQR = Assert.IsType<Telrivia.Designer.Drawing.QRSymbol>(oCode.GetSymbol(Encoding.ASCII.GetBytes("secret|open"), null, false));
            Assert.Equal("secret", Encoding.ASCII.GetString(oSQR.EncryptionData));
            Assert.Equal("open", Encoding.ASCII.GetString(oSQR.Data));

            CompositeSymbol oComposite = new CompositeSymbol() { CompositeType = EnumSymbolTypes.Gs1DataBar_ExpandedStackedComposite, Segment = 4 };
            // The primary and composite data are passed as separate byte arrays; the composite
            // type selects the expanded stacked symbol, and Segment 4 carries over.
            var oGS1 = Assert.IsType<Telrivia.Designer.Drawing.GS1CompositeSymbol>(oComposite.GetSymbol(Encoding.ASCII.GetBytes("0104912345678904"), Encoding.ASCII.GetBytes("10ABC"), 0, null));
            Assert.Equal(Telrivia.Designer.Drawing.GS1CompositeSymbol.SymbolTypes.GS1DatabarExpandedStacked, oGS1.SymbolType);
            Assert.Equal(4, oGS1.Segment);
        }
    }
}
