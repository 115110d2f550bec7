/*
 * Builds layouts in code and saves them into a temp folder for each test. It runs MLComponent over
 * a FILE port or a LAN connection to a PrinterStandIn, then compares the bytes produced with bytes
 * assembled from the GENERIC-203 command templates. T, Locate, QR, Label and Bytes build the
 * expected side: T fetches a template and fills its bracketed names, Label wraps a body in a
 * frame, and Bytes encodes it in shift_jis. NewLayout, NewQR, Save, NewFileComponent and Run build
 * the actual side. Run opens the port, calls one method, closes the port and returns the output
 * file's bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using TELRIVIA.MLV5.Common.Design;
using TELRIVIA.MLV5.Common.Design.Data;
using TELRIVIA.MLV5.Common.Design.Data.Base;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Input.Data;
using TELRIVIA.MLV5.Common.Print;
using TELRIVIA.MLV5.Common.Printer;
using TELRIVIA.MLV5.Common.Variable.Data;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// Output, OutputHeader and OutputTail through new MLComponent(): the bytes are compared with bytes
    /// built here from the templates of PrinterDefinitions.xml (GENERIC-203) and the print data.
    /// In the cloud collection, whose fixture writes MLComponentSettings.xml beside the component.
    /// </summary>
    [Collection("Cloud")]
    public class OutputTests : IDisposable
    {
        /// <summary>
        /// Loaded once by the static initializer and shared by every expected-byte helper.
        /// </summary>
        static readonly Printer s_oPrinter = LoadPrinter();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, layouts
        /// and out.prn.
        /// </summary>
        readonly string m_sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public OutputTests()
        {
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            // A recursive delete removes the saved layouts and the output file.
            Directory.Delete(m_sFolder, true);
        }

        static Printer LoadPrinter()
        {
            // Same static settings as PrinterManagerTests. The result of Initialize is ignored
            // here; only the model lookup is kept.
            ManagerBase.ComponentType = TELRIVIA.MLV5.Common.Printer.EnumComponentType.MLComponent;
            ManagerBase.m_oMLComponentAssembly = typeof(PrinterManager).Assembly;
            PrinterManager oManager = new PrinterManager();
            oManager.Initialize(out string sError);
            return oManager.Printers["GENERIC-203"];
        }

        #region expected bytes from the printer definitions
        /// <summary>The template of the definitions with the control codes written out, and [Name] value pairs replaced.</summary>
        static string T(string sKey, string sSubKey = "", params string[] aParams)
        {
            // Single requires exactly one command with this key and sub key. The <ESC>, <STX> and
            // <ETX> names become the bytes 0x1B, 0x02 and 0x03.
            string s = s_oPrinter.PrinterInfo.SymbolCommand.Commands.Single(o => o.Key == sKey && o.SubKey == sSubKey).Text
                .Replace("<ESC>", "\x1B").Replace("<STX>", "\x02").Replace("<ETX>", "\x03");
            // aParams holds name, value pairs, and each name is replaced wherever it appears;
            // Locate, for example, passes "[X]" with "0040" for x 40.
            for (int i = 0; i < aParams.Length; i += 2)
            {
                s = s.Replace(aParams[i], aParams[i + 1]);
            }
            return s;
        }

        static string Locate(int nX, int nY)
        {
            // The rotation is always 0, and X and Y are padded to four digits: 40,30 gives 0040
            // and 0030.
            return T("Locate", "", "[Rotation]", "0", "[X]", nX.ToString("0000"), "[Y]", nY.ToString("0000"));
        }

        /// <summary>A QR code (Model 2, level M, cell 4, auto mode, version 0) at 40,30.</summary>
        static string QR(string sData)
        {
            // DataLength is the shift_jis byte count in four digits, not the character count;
            // "AB,C 12" is 7 bytes, so it gives 0007.
            return Locate(40, 30) + T("QrCode_Model2", "Version", "[ErrorCollectionLevel]", "M", "[CellSize]", "04", "[DataMode]", "M",
                "[Version]", "00", "[DataLength]", Encoding.GetEncoding("shift_jis").GetByteCount(sData).ToString("0000"), "[Data]", sData);
        }

        static readonly string Offset0 = T("Offset", "", "[OffsetX]", "+000", "[OffsetY]", "+000");

        /// <summary>One label frame: job start, the print conditions (default: offset 0), the body, quantity and end.</summary>
        static string Label(string sBody, int nQty, string sConditions = null)
        {
            // The quantity is written as six digits, so 2 becomes 000002; the conditions come
            // between job start and body.
            return T("JobStart") + (sConditions ?? Offset0) + sBody + T("Quantity", "", "[Qty]", nQty.ToString("000000")) + T("JobEnd");
        }

        static byte[] Bytes(string s)
        {
            return Encoding.GetEncoding("shift_jis").GetBytes(s);
        }
        #endregion

        #region layouts
        /// <summary>A layout with a print-number column and one input column per variable, 1..nVariables.</summary>
        static MLFile NewLayout(int nVariables, params DesignObjectBase[] aObjects)
        {
            // Qty is the first column, then In1 to InN with input order i and variable number i,
            // each tied to the input variable Var i, so print data reads as the quantity and then
            // the values.
            MLFile oLayout = new MLFile() { FileType = EnumMLPFileType.Layout, CreatorProductName = "MLV6", FileVersion = 9, MLFileVersion = 9 };
            oLayout.DesignSettings.PrinterModel = "GENERIC-203";
            oLayout.InputSettings.InputObjects.Add(new Input() { ObjectID = "qty", Name = "Qty", InputObjectType = EnumInputObjectType.PrintNumber });
            for (int i = 1; i <= nVariables; i++)
            {
                oLayout.InputSettings.InputObjects.Add(new Input() { ObjectID = "in" + i, Name = "In" + i, InputObjectType = EnumInputObjectType.Input, InputOrder = i, VariableNumber = i });
                oLayout.Variables.Add(new VariableItem() { Number = i, Name = "Var" + i, Type = EnumVariableType.Input });
            }
            oLayout.DesignObjects.AddRange(aObjects);
            return oLayout;
        }

        static TwoDimensionCode NewQR(int nVariableNumber, string sFixData = null)
        {
            // With fixed data the QR prints PasteData; otherwise it prints the variable with the
            // given number. X 40 and Y 30 match QR() above.
            return new TwoDimensionCode()
            {
                Name = "QR", X = 40, Y = 30, TwoDimensionCodeType = EnumSymbolTypes.QrCode_Model2, TwoDimensionCodeSettings = new QRModelTwoSettings(),
                DataType = (sFixData == null) ? EnumDataType.Variable : EnumDataType.Fix, PasteData = sFixData, VariableNumber = nVariableNumber
            };
        }

        string Save(MLFile oLayout, string sName = "layout.mllayx")
        {
            string sPath = Path.Combine(m_sFolder, sName);
            // CheckCharacters is off, as in the layout round-trip test, so layout data holding
            // control characters can still be written.
            using (XmlWriter oWriter = XmlWriter.Create(sPath, new XmlWriterSettings() { CheckCharacters = false }))
            {
                new XmlSerializer(typeof(MLFile)).Serialize(oWriter, oLayout);
            }
            return sPath;
        }

        /// <summary>A component on FILE with the layout and print data.</summary>
        MLComponent NewFileComponent(MLFile oLayout, string sPrnData)
        {
            // Saves the layout on every call, so edits to an MLFile only count for components
            // created after them.
            return new MLComponent { Setting = "FILE:" + Path.Combine(m_sFolder, "out.prn") + ",0", LayoutFile = Save(oLayout), PrnData = sPrnData };
        }

        /// <summary>OpenPort, the method with its expected result, ClosePort; the file's bytes.</summary>
        byte[] Run(MLComponent oComponent, Func<MLComponent, int> oMethod, int nExpected = 0)
        {
            // Every step's return code is asserted, and the whole file is returned, so a method
            // that fails before writing yields an empty array.
            Assert.Equal(0, oComponent.OpenPort(0));
            Assert.Equal(nExpected, oMethod(oComponent));
            Assert.Equal(0, oComponent.ClosePort());
            return System.IO.File.ReadAllBytes(Path.Combine(m_sFolder, "out.prn"));
        }
        #endregion

        [Theory]
        [InlineData(PrnDataTypes.Tsv, "2\tAB,C 12", "AB,C 12")]
        [InlineData(PrnDataTypes.Csv, "2,\"AB,C 12\"", "AB,C 12")]
        [InlineData(PrnDataTypes.Prn, "2 AB,C", "AB,C")]
        public void Output_QRCodeFromPrintData_WritesOneLabelFrameWithTheQuantity(PrnDataTypes ePrnDataType, string sPrnData, string sCode)
        {
            // NewFileComponent leaves the print data type at its default; it is set to the
            // theory's format before Run.
            MLComponent oComponent = NewFileComponent(NewLayout(1, NewQR(1)), sPrnData);
            oComponent.PrnDataType = ePrnDataType;

            // Each format separates quantity and code differently. TSV uses a tab and CSV uses a
            // comma with quotes that keep "AB,C 12" whole. In Prn the space ends the quantity, so
            // the code is "AB,C".
            Assert.Equal(Bytes(Label(QR(sCode), 2)), Run(oComponent, o => o.Output()));
        }

        [Fact]
        public void Output_PrnDataArray_OnAMultipleLayoutOverLan_SendsARecordPerLabelAndWaitsForItsAck_AndIsRefusedOnASingleLayout()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                // Port 0 lets the system choose a free port, which is then read back through
                // CommandPort.
                oPrinter.ListenTcp(0, -1);
                MLFile oLayout = NewLayout(1, NewQR(1));
                oLayout.DesignSettings.MultipleSettings.IsMultiple = true;
                var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort, LayoutFile = Save(oLayout) };
                string[] aPrnData = { "2\tAAA", "3\tBBB" };
                // The array of records is the print data here; PrnData is not set.
                Assert.Equal(0, oComponent.SetPrnDataArray(ref aPrnData));

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.Output());

                // The ENQ bytes the component sends besides the frames are removed, so only the
                // two label frames, each with its own quantity, are compared.
                Assert.Equal(Bytes(Label(QR("AAA"), 2) + Label(QR("BBB"), 3)), oPrinter.Received.Where(b => b != PrinterStandIn.ENQ).ToArray());

                oLayout.DesignSettings.MultipleSettings.IsMultiple = false;
                oComponent.LayoutFile = Save(oLayout, "single.mllayx");
                oComponent.SetPrnDataArray(ref aPrnData);
                // The same array on a layout that is not marked multiple gives 804 instead of
                // printing.
                Assert.Equal(804, oComponent.Output());
                Assert.Equal(0, oComponent.ClosePort());
            }
        }

        [Fact]
        public void OutputHeaderAndOutputTail_PrintTheHeadAndTailLayouts_OrGiveTheirErrors()
        {
            // The head layout prints fixed data; the tail layout takes the record's variable columns by position.
            Save(NewLayout(0, NewQR(0, "HEAD")), "head.mllayx");
            // NewQR(7) uses variable 7, which NewLayout(0) does not create, so it is added by
            // hand.
            MLFile oTail = NewLayout(0, NewQR(7));
            oTail.Variables.Add(new VariableItem() { Number = 7, Name = "Tail" });
            Save(oTail, "tail.mllayx");
            MLFile oLayout = NewLayout(1, NewQR(1));
            HeaderTailSettings oSettings = oLayout.InputSettings.PrintOperationSettings.HeaderTailSettings;

            MLComponent oComponent = NewFileComponent(oLayout, "5\tCODE");
            // With header and tail output switched off, OutputHeader gives 820 and OutputTail
            // gives 821.
            Run(oComponent, o => o.OutputHeader(), 820);
            Run(oComponent, o => o.OutputTail(), 821);

            // Switched on but naming files that do not exist: 101 for the header, 102 for the
            // tail.
            oSettings.HasHeaderOutput = oSettings.HasTailOutput = true;
            oSettings.HeaderFileName = "nohead.mllayx";
            oSettings.TailFileName = "notail.mllayx";
            // A new component is made each time because NewFileComponent saves the edited oLayout
            // again; the earlier component still points at the old file.
            oComponent = NewFileComponent(oLayout, "5\tCODE");
            Run(oComponent, o => o.OutputHeader(), 101);
            Run(oComponent, o => o.OutputTail(), 102);

            oSettings.HeaderFileName = "head.mllayx";
            // A bare name and a full path in the test folder both find their layouts.
            oSettings.TailFileName = Path.Combine(m_sFolder, "tail.mllayx");
            oComponent = NewFileComponent(oLayout, "5\tCODE");
            Assert.Equal(Bytes(Label(QR("HEAD"), 1)), Run(oComponent, o => o.OutputHeader()));
            // Both the head and the tail frames carry quantity 1, not the record's 5.
            Assert.Equal(Bytes(Label(QR("CODE"), 1)), Run(oComponent, o => o.OutputTail()));
        }

        [Fact]
        public void Output_CompositeSymbol_SendsItsTemplateWithBothParts()
        {
            var oComposite = new CompositeSymbol()
            {
                Name = "CS", X = 10, Y = 20, CompositeType = EnumSymbolTypes.Gs1DataBar_ExpandedComposite, DataType = EnumDataType.Variable,
                VariableNumber1 = 1, VariableNumber2 = 2, Magnification = 3, CompositeHeight = 80
            };
            MLComponent oComponent = NewFileComponent(NewLayout(2, oComposite), "1\t0104912345678904\t10ABC");

            // Magnification 3 becomes 03 and height 80 becomes 080, and the two variables are
            // joined by "|" into one data field.
            string sBody = Locate(10, 20) + T("Gs1DataBar_ExpandedComposite", "", "[BarExpand]", "03", "[BarHeight]", "080", "[Data]", "0104912345678904|10ABC");
            Assert.Equal(Bytes(Label(sBody, 1)), Run(oComponent, o => o.Output()));
        }

        [Theory]
        [InlineData(EnumSymbolTypes.DataMatrix, "[DataLengthDataMatrix]", 4)]
        [InlineData(EnumSymbolTypes.Gs1_DataMatrix, "[DataLengthGS1DataMatrix]", 2)]
        public void Output_DataMatrix_PadsTheDataWithNulsUpToItsCount_AndSendsThePaddedLength(EnumSymbolTypes eType, string sLengthKey, int nNuls)
        {
            // The cast to the base type lets both settings types share one variable.
            BaseDataMatrixSettings oSettings = (eType == EnumSymbolTypes.DataMatrix) ? (BaseDataMatrixSettings)new DataMatrixECC200Settings() : new GS1DataMatrixSettings();
            // AutoNullCount 10 is the same for both types, yet, as the theory data expects, the
            // 6-byte "ABCDEF" gets 4 NULs for DataMatrix and 2 for GS1 DataMatrix.
            oSettings.AutoNullCount = 10;
            var oCode = new TwoDimensionCode() { Name = "DM", X = 40, Y = 30, TwoDimensionCodeType = eType, TwoDimensionCodeSettings = oSettings, DataType = EnumDataType.Variable, VariableNumber = 1 };
            MLComponent oComponent = NewFileComponent(NewLayout(1, oCode), "1\tABCDEF");

            // The length key differs by type, and the length counts the padding: 6 + 4 gives 0010.
            string sBody = Locate(40, 30) + T(eType.ToString(), "", "[CellSizeX]", "04", "[CellSizeY]", "04", "[CellNumber]", "000", "[CellLines]", "000",
                sLengthKey, (6 + nNuls).ToString("0000"), "[Data]", "ABCDEF" + new string('\0', nNuls));
            Assert.Equal(Bytes(Label(sBody, 1)), Run(oComponent, o => o.Output()));
        }

        [Fact]
        public void Output_PrintConditionsSortMarkAndCuts_ReachTheFrames()
        {
            MLFile oLayout = NewLayout(1, NewQR(1));
            oLayout.InputSettings.PrintOperationSettings.PrintSettings.SortingMarkCutType = EnumSortingMarkCutType.Row;
            // The print data is null; the records come from the array set below.
            MLComponent oComponent = NewFileComponent(oLayout, null);
            string[] aPrnData = { "2\tA", "3\tB" };
            oComponent.SetPrnDataArray(ref aPrnData);
            // Darkness "3,A" is sent as 3A, and the offset "1.5,-2" becomes +015 and -020, that is
            // tenths with a sign and three digits.
            oComponent.Darkness = "3,A";
            oComponent.Speed = "4";
            oComponent.Offset = "1.5,-2";
            oComponent.SortMark = true;
            oComponent.EjectCut = true;

            // The sort mark goes on the first label only; the layout's cut per row cuts after each record.
            string sConditions = T("Darkness", "", "[Darkness]", "3A") + T("Speed", "", "[Speed]", "4") + T("Offset", "", "[OffsetX]", "+015", "[OffsetY]", "-020");
            // Per frame the order is: conditions, then the sort mark (first label only), then the
            // cut with the record's quantity, then the eject cut.
            Assert.Equal(Bytes(
                Label(QR("A"), 2, sConditions + T("SortMark") + T("Cut", "", "[CutQty]", "2") + T("EjectCut")) +
                Label(QR("B"), 3, sConditions + T("Cut", "", "[CutQty]", "3") + T("EjectCut"))),
                Run(oComponent, o => o.Output()));

            // "S" leaves darkness, speed and offset to the printer; a multi-cut count replaces the record's cut.
            oComponent.Darkness = oComponent.Speed = "S";
            // "S" applies to each axis of the offset separately.
            oComponent.Offset = "S,S";
            oComponent.SortMark = oComponent.EjectCut = false;
            oComponent.MultiCut = 5;
            Assert.Equal(Bytes(Label(QR("A"), 2, T("Cut", "", "[CutQty]", "5")) + Label(QR("B"), 3, T("Cut", "", "[CutQty]", "5"))),
                Run(oComponent, o => o.Output()));
        }

        [Fact]
        public void Output_FormOverlaySaveClearsAndStoresTheFirstLabel_LoadRecallsItOnEach_AndATwoSidedLayoutRefusesBoth()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ListenTcp(0, -1);
                MLFile oLayout = NewLayout(1, NewQR(1));
                // One connection serves both outputs and the refused calls that follow.
                var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort, LayoutFile = Save(oLayout), PrnData = "1\tF" };
                Assert.Equal(0, oComponent.OpenPort(0));

                oComponent.Formoverlay = FormoverlayTypes.Save;
                Assert.Equal(0, oComponent.Output());
                oComponent.Formoverlay = FormoverlayTypes.Load;
                Assert.Equal(0, oComponent.Output());

                // A fixed frame that is expected once, ahead of the first saved label.
                string sClear = "\x02\x1B" + "A\x1B*&\x1BZ\x03";
                // The saved and loaded labels differ only in the overlay command that follows the
                // default offset.
                Assert.Equal(Bytes(sClear + Label(QR("F"), 1, Offset0 + T("FormOverlaySave")) + Label(QR("F"), 1, Offset0 + T("FormOverlayLoad"))),
                    oPrinter.Received.Where(b => b != PrinterStandIn.ENQ).ToArray());

                oLayout.DesignSettings.PrinterBothSide = true;
                oComponent.LayoutFile = Save(oLayout, "both.mllayx");
                oComponent.PrnData = "1\tF";
                // The two-sided layout gives 803 with Load still selected, and again with Save.
                Assert.Equal(803, oComponent.Output());
                oComponent.Formoverlay = FormoverlayTypes.Save;
                Assert.Equal(803, oComponent.Output());
                Assert.Equal(0, oComponent.ClosePort());
            }
        }

        [Fact]
        public void Output_TwoSidedLayoutOverLan_SendsAFrontAndABackFramePerLabel_AndWaitsForBothAcks()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ListenTcp(0, -1);
                MLFile oLayout = NewLayout(1, NewQR(1));
                oLayout.DesignSettings.PrinterBothSide = true;
                TwoDimensionCode oBack = NewQR(1);
                oBack.Name = "Back";
                oBack.IsBackSide = true;
                oBack.Y = 50;
                oLayout.DesignObjects.Add(oBack);
                // Timeout 2 bounds the wait for the two acknowledgements.
                var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort, Timeout = 2, LayoutFile = Save(oLayout), PrnData = "2\tF" };

                // The front frame is sent without waiting; the back frame then waits for both sides' ACKs.
                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.Output());
                Assert.Equal(0, oComponent.ClosePort());

                // The back frame matches the front QR except for its position: the Y 30 locate
                // prefix is swapped for one at Y 50.
                string sBack = Locate(40, 50) + QR("F").Substring(Locate(40, 30).Length);
                Assert.Equal(Bytes(Label(QR("F"), 2) + Label(sBack, 2)), oPrinter.Received.Where(b => b != PrinterStandIn.ENQ).ToArray());
            }
        }

        [Fact]
        public void Output_Async_RaisesOutputStatusWithTheJob()
        {
            MLComponent oComponent = NewFileComponent(NewLayout(1, NewQR(1)), "1\tASYNC");
            oComponent.StatusID = 7;
            oComponent.JobName = "job7";
            string sStatus = null;
            var oRaised = new ManualResetEventSlim();
            // The handler records the status id, the job name and the result, then signals the
            // test thread.
            oComponent.OutputStatus += (nStatusID, sJobName, nResult) => { sStatus = nStatusID + "," + sJobName + "," + nResult; oRaised.Set(); };

            // With 1 passed to OpenPort, the result of Output is delivered later through
            // OutputStatus.
            Assert.Equal(0, oComponent.OpenPort(1));
            Assert.Equal(0, oComponent.Output());
            // Waits up to ten seconds; the file is compared only after the event and ClosePort.
            Assert.True(oRaised.Wait(10000));
            Assert.Equal(0, oComponent.ClosePort());

            Assert.Equal("7,job7,0", sStatus);
            Assert.Equal(Bytes(Label(QR("ASYNC"), 1)), System.IO.File.ReadAllBytes(Path.Combine(m_sFolder, "out.prn")));
        }

        /// <summary>
        /// Each row pairs an object the component cannot print with the expected code. rMQR and the
        /// GS1 DataBar Limited composite give 55. A QR on variable 9, which NewLayout(1) lacks,
        /// gives 57.
        /// </summary>
        public static TheoryData<DesignObjectBase, int> ObjectsThatCannotPrint => new TheoryData<DesignObjectBase, int>
        {
            { new TwoDimensionCode() { Name = "R", TwoDimensionCodeType = EnumSymbolTypes.RmQr, TwoDimensionCodeSettings = new RMQRSettings(), DataType = EnumDataType.Variable, VariableNumber = 1 }, 55 },
            { new CompositeSymbol() { Name = "L", CompositeType = EnumSymbolTypes.Gs1DataBar_LimitedComposite, DataType = EnumDataType.Variable, VariableNumber1 = 1 }, 55 },
            { NewQR(9), 57 },
        };

        [Theory]
        [MemberData(nameof(ObjectsThatCannotPrint))]
        public void Output_AnUnsupportedSymbolOrAMissingVariable_GivesTheConvertedErrorAndSendsNothing(DesignObjectBase oObject, int nExpected)
        {
            MLComponent oComponent = NewFileComponent(NewLayout(1, oObject), "1\tX");

            // An empty file shows that nothing is written when any object fails.
            Assert.Empty(Run(oComponent, o => o.Output(), nExpected));
        }

        [Fact]
        public void Output_WithTheSymbolDrawingCheck_PrintsAValidCode_AndRefusesDataTheEncoderCannotDraw()
        {
            MLFile oLayout = NewLayout(1, NewQR(1));
            // With IsSymbolDrawing on, the output is only sent if the encoder can draw the symbol.
            oLayout.InputSettings.PrintOperationSettings.ErrorSettings.IsSymbolDrawing = true;
            MLComponent oComponent = NewFileComponent(oLayout, "1\tVALID");
            Assert.Equal(Bytes(Label(QR("VALID"), 1)), Run(oComponent, o => o.Output()));

            // More alphanumeric characters than the largest QR code holds.
            oComponent.PrnData = "1\t" + new string('A', 4500);
            // This gives the same code 57 as a missing variable, and again no bytes are written.
            Assert.Empty(Run(oComponent, o => o.Output(), 57));
        }
    }
}
