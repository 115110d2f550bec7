/*
 * Exercises MLComponent through the calls a COM client makes: opening a port from a Setting
 * string, sending raw commands, reading status and replies, the asynchronous queue with its
 * events, property checks and the layout-information calls. Most port tests go through OpenLan,
 * which starts a PrinterStandIn on loopback and opens a LAN Setting against its command port;
 * serial tests use a named port the printer side serves. Jobs report integer codes with 0 for
 * success. The exception is SendStringData, which returns the reply and throws
 * MLComponentException on failure. Layout tests read the sample layout or write small MLFile
 * layouts into the temp folder.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The jobs through new MLComponent(), as a COM client calls them: LAN against the printer
    /// stand-in, COM through its pty.
    /// </summary>
    public class ComponentTests
    {
        /// <summary>
        /// Code page 28591 maps each character from 0 to 255 to the byte of the same value, so
        /// strings holding control characters convert to exactly the bytes the printer receives.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Also used by ComponentRuleTests. It starts the TCP listener, points Setting at the
        /// command port with Timeout 1, and fails the test unless OpenPort returns 0. nSyncMode
        /// goes straight to OpenPort; 1 is the queued mode used in
        /// OpenPortAsync_SendsEveryResultThroughItsEvent_AndCountsTheQueue.
        /// </summary>
        internal static MLComponent OpenLan(PrinterStandIn oPrinter, int nSyncMode = 0)
        {
            oPrinter.ListenTcp(0, -1);
            var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort, Timeout = 1 };
            Assert.Equal(0, oComponent.OpenPort(nSyncMode));
            return oComponent;
        }

        [Fact]
        public void NewComponent_VersionCarriesTheAssemblyVersion()
        {
            // Only the end of Version is compared, so any text before ", Version " may vary.
            Assert.EndsWith(", Version " + typeof(MLComponent).Assembly.GetName().Version, new MLComponent().Version);
        }

        [Fact]
        public void NewComponent_IsNotMarkedSafeForUntrustedCallersOrData()
        {
            // GetInterfaceSafetyOptions returns S_OK but reports no supported or enabled options.
            // Asking to enable both untrusted-caller and untrusted-data flags (mask 3, options 3)
            // gives E_FAIL, while clearing them (options 0) gives S_OK.
            IObjectSafety oSafety = new MLComponent();
            Guid oIid = typeof(IMLComponent).GUID;
            int nSupported = -1, nEnabled = -1;

            Assert.Equal(0u, oSafety.GetInterfaceSafetyOptions(ref oIid, ref nSupported, ref nEnabled));
            Assert.Equal(0, nSupported);
            Assert.Equal(0, nEnabled);
            Assert.Equal(0x80004005u, oSafety.SetInterfaceSafetyOptions(ref oIid, 3, 3));
            Assert.Equal(0u, oSafety.SetInterfaceSafetyOptions(ref oIid, 3, 0));
        }

        [Fact]
        public void NewComponent_OpenPortExOutputGetStatusClosePort_OnLan()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ListenTcp(0, -1);
                // No Timeout is set here, so the component's default applies.
                var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort };

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.ExOutput("\x02\u001BA\x1BZ\x03"));
                string sStatus = string.Empty;
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                Assert.Equal(0, oComponent.ClosePort());

                Assert.Equal("00A000000", sStatus);
                // The ExOutput string reaches the printer byte for byte, followed by the single
                // byte GetStatus sends.
                Assert.Equal(Encoding.ASCII.GetBytes("\x02\u001BA\x1BZ\x03\x05"), oPrinter.Received);
            }
        }

        [Fact]
        public void Com_ExOutputAndGetStatusThroughThePty()
        {
            string sPortName = "COM" + new Random().Next(100, 32767);
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ServeSerial(sPortName);
                // The serial form puts baud, parity, data bits and stop bits after the port name
                // and a colon, matching the CommunicationSerial arguments in CommunicationTests.
                var oComponent = new MLComponent { Setting = sPortName + ":9600,N,8,1", Timeout = 1 };

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.ExOutput("\x02\x1BZ\x03"));
                string sStatus = string.Empty;
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                Assert.Equal(0, oComponent.ClosePort());
                Assert.Equal("00A000000", sStatus);
            }
        }

        [Fact]
        public void Lan_ExOutputB_SendCancel_AndCut_SendTheirBytes()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                MLComponent oComponent = OpenLan(oPrinter);
                // The sample layout's printer is GENERIC-203 (see ComponentLayoutTests), and the
                // bytes Cut sends below are that printer's cut command.
                oComponent.LayoutFile = LayoutFileTests.SampleLayoutPath();
                byte[] aCommand = { 0x02, 0x1B, 0x5A, 0x03 };

                // Received follows the call order: the ExOutputB bytes, then the single 0x18 from
                // SendCancel, then the cut command.
                Assert.Equal(0, oComponent.ExOutputB(ref aCommand));
                Assert.Equal(0, oComponent.SendCancel());
                Assert.Equal(0, oComponent.Cut());
                oComponent.ClosePort();

                // GENERIC-203's cut command {^A^CT1^Z}: ^ is ESC, { STX and } ETX
                Assert.Equal(Latin1.GetBytes("\x02\x1BZ\x03\x18\x02\u001BA\u001BCT1\x1BZ\x03"), oPrinter.Received);
            }
        }

        [Fact]
        public void SendStringDataAndSendRawData_ReadTheReplyByLengthOrEndChar()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                // Each Replies entry gives the text the printer sends back when that command body
                // arrives.
                oPrinter.Replies["Q1"] = "ANSWER";
                oPrinter.Replies["Q2"] = "AB\rCD";
                MLComponent oComponent = OpenLan(oPrinter);
                byte[] aCommand = Latin1.GetBytes("\x02Q2\x03");

                // With a length of 6 and no end character, the read stops after six characters,
                // which is the whole "ANSWER".
                Assert.Equal("ANSWER", oComponent.SendStringData(0, "\x02Q1\x03", 6, ""));
                // Length 0 with end character CR reads up to and including the CR. Only A, B and
                // CR come back, as uppercase hex, and "CD" is left out.
                string sHex = (string)oComponent.SendRawData(2, ref aCommand, 0, "\r");
                oComponent.ClosePort();

                // up to the end character
                Assert.Equal("41420D", sHex);
            }
        }

        [Fact]
        public void ExInputAndExInputCount_ReadWhatThePrinterSent()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.Replies["Q"] = "REPLY";
                MLComponent oComponent = OpenLan(oPrinter);
                // With the ACK check off, ExOutput does not consume the answer, so the
                // five-character reply stays buffered for ExInputCount and ExInput.
                oComponent.ExOutputAckCheck = false;

                Assert.Equal(0, oComponent.ExOutput("\x02Q\x03"));
                // The reply arrives on its own schedule. SpinUntil polls for up to two seconds,
                // and the next assertion fails if the count never reaches 5.
                SpinWait.SpinUntil(() => oComponent.ExInputCount() == 5, 2000);
                Assert.Equal(5, oComponent.ExInputCount());
                // ExInput(0, 0) returns everything buffered and empties the buffer, so the count
                // drops back to 0.
                Assert.Equal("REPLY", oComponent.ExInput(0, 0));
                Assert.Equal(0, oComponent.ExInputCount());
                oComponent.ClosePort();
            }
        }

        [Fact]
        public void GetStatus_Status4OnTwoPorts_GivesTwentyFiveCharacters()
        {
            // Status is not set here, so the 25-character string checked below is whatever the
            // printer answers by default.
            using (var oPrinter = new PrinterStandIn(true) { Mode = PrinterStandIn.Modes.None })
            {
                oPrinter.ListenTcp(0, 0);
                var oComponent = new MLComponent
                {
                    Setting = "LAN:127.0.0.1," + oPrinter.CommandPort + "," + oPrinter.StatusPort,
                    Protocol = Protocols.Status4,
                    Timeout = 1,
                };
                string sStatus = string.Empty;

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                oComponent.ClosePort();
                Assert.Equal("00A0000000000000000000000", sStatus);
            }
        }

        [Fact]
        public void OpenPortAsync_SendsEveryResultThroughItsEvent_AndCountsTheQueue()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                var oEvents = new BlockingCollection<string>();
                // With sync mode 1, each call below returns at once and its outcome arrives later
                // through the matching event.
                MLComponent oComponent = OpenLan(oPrinter, 1);
                oComponent.LayoutFile = LayoutFileTests.SampleLayoutPath();
                oComponent.PrnData = "1\t123";
                oComponent.StatusID = 7;
                oComponent.JobName = "job";
                oComponent.OutputStatus += (nId, sJob, nResult) => oEvents.Add("Output " + nId + " " + sJob);
                oComponent.ExOutputStatus += nResult => oEvents.Add("ExOutput " + nResult);
                oComponent.SendDataStatus += (nResult, oData) => oEvents.Add("SendData " + nResult + " " + oData);
                oComponent.RecvStatus += (sStatus, nResult) => oEvents.Add("Recv " + nResult + " " + sStatus);
                oComponent.CutStatus += nResult => oEvents.Add("Cut " + nResult);
                oComponent.CancelStatus += nResult => oEvents.Add("Cancel " + nResult);
                oPrinter.Replies["Q"] = "OK";

                Assert.Equal(0, oComponent.Output());
                Assert.Equal(0, oComponent.ExOutput("\x02\x1BZ\x03"));
                // While queued, SendStringData returns an empty string; the reply "OK" arrives
                // through SendDataStatus instead.
                Assert.Equal("", oComponent.SendStringData(0, "\x02Q\x03", 2, ""));
                string sStatus = string.Empty;
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                Assert.Equal(0, oComponent.Cut());
                // Five jobs have just been queued and at least one is still pending, so the count
                // lies between 1 and 5.
                Assert.InRange(oComponent.OutBufferCount, 1, 5);

                // Take waits up to five seconds for each event, so five takes collect one event
                // per queued job.
                var oSeen = Enumerable.Range(0, 5).Select(i => Take(oEvents)).ToList();
                // The count drops just after each event is raised.
                Assert.True(SpinWait.SpinUntil(() => oComponent.OutBufferCount == 0, 5000));
                // SendCancel is issued only after the queue is empty, and its event is taken
                // separately, making six events in all.
                Assert.Equal(0, oComponent.SendCancel());
                oSeen.Add(Take(oEvents));
                oComponent.ClosePort();

                // The events are sorted ordinally before the comparison, so the check ignores the
                // order in which they were raised. Output carries StatusID 7 and JobName, and Recv
                // carries the nine-character status.
                Assert.Equal(new[] { "Cancel 0", "Cut 0", "ExOutput 0", "Output 7 job", "Recv 0 00A000000", "SendData 0 OK" }, oSeen.OrderBy(s => s, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// Fails the test with a message instead of blocking forever when no event comes within
        /// five seconds.
        /// </summary>
        static string Take(BlockingCollection<string> oEvents)
        {
            Assert.True(oEvents.TryTake(out string sEvent, 5000), "an event did not come");
            return sEvent;
        }
    }

    /// <summary>
    /// The rules the jobs rest on: property checks, the Setting forms, the port's state and the
    /// printer's error answers.
    /// </summary>
    public class ComponentRuleTests
    {
        [Fact]
        public void Properties_RefuseValuesOutOfRange()
        {
            // Each setter checks its value at once. Timeout 0 and 61, StatusID 100, MultiCut -3,
            // an Offset of "100,0" or with a single value, and a Protocol outside the enum throw
            // ArgumentOutOfRangeException. A Darkness with an empty second part throws
            // ArgumentException.
            var oComponent = new MLComponent();

            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Timeout = 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Timeout = 61);
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.StatusID = 100);
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.MultiCut = -3);
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Offset = "100,0");
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Offset = "1");
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Protocol = (Protocols)2);
            Assert.Throws<ArgumentException>(() => oComponent.Darkness = "5,");
        }

        [Fact]
        public void JobNameAndSpeed_CountBytesInShiftJis()
        {
            // JobName is measured in Shift-JIS bytes. 16 half-width kana are 16 bytes and 8
            // full-width characters are 16, so both pass; 9 full-width characters are 18 bytes and
            // are refused. A refused value leaves the previous one in place, which the last
            // assertion checks.
            var oComponent = new MLComponent();

            oComponent.JobName = new string('ｱ', 16);    // half-width kana: one byte each
            oComponent.JobName = new string('ア', 8);     // full-width: two bytes each
            Assert.Throws<ArgumentException>(() => oComponent.JobName = new string('ア', 9));
            // Speed tells the two failures apart: "ab1" throws ArgumentOutOfRangeException, and
            // the full-width character throws ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => oComponent.Speed = "ab1");
            Assert.Throws<ArgumentException>(() => oComponent.Speed = "ア");
            Assert.Equal(new string('ア', 8), oComponent.JobName);
        }

        [Fact]
        public void Offset_IsReadInTheComponentsCulture_AndTheCallersCultureStays()
        {
            CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator. Offset must still read "1.5,-2" with a
            // dot as the decimal point and the comma between values, then give back the same text,
            // without changing the caller's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var oComponent = new MLComponent { Offset = "1.5,-2" };

                Assert.Equal("1.5,-2", oComponent.Offset);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave de-DE on the test
                // thread for later tests.
                Thread.CurrentThread.CurrentCulture = oCulture;
            }
        }

        [Fact]
        public void PortSettings_AreRefusedWhileThePortIsOpen()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                MLComponent oComponent = ComponentTests.OpenLan(oPrinter);
                string sSetting = oComponent.Setting;

                // Writing back the same Setting and Timeout while the port is open is accepted;
                // only a changed value throws InvalidOperationException.
                oComponent.Setting = sSetting;
                oComponent.Timeout = 1;
                Assert.Throws<InvalidOperationException>(() => oComponent.Setting = "FILE:other.prn,0");
                Assert.Throws<InvalidOperationException>(() => oComponent.Protocol = Protocols.Status4);
                Assert.Throws<InvalidOperationException>(() => oComponent.Timeout = 2);
                oComponent.ClosePort();
                // After ClosePort the same Timeout change succeeds.
                oComponent.Timeout = 2;
            }
        }

        [Theory]
        [InlineData("", 1)]
        [InlineData("XYZ:1", 1)]
        [InlineData("COM0:9600,N,8,1", 1)]
        [InlineData("COM3:1200,N,8,1", 1)]
        [InlineData("COM3:9600,X,8,1", 1)]
        [InlineData("COM3:9600,N,6,1", 1)]
        [InlineData("COM3:9600,N,8,3", 1)]
        [InlineData("COM3:9600,N,8", 1)]
        [InlineData("LAN:0.0.0.0", 1)]
        [InlineData("LAN:255.255.255.255", 1)]
        [InlineData("LAN:127.0.0", 1)]
        [InlineData("LAN:127.0.0.1,x", 1)]
        [InlineData("FILE:out.prn", 1)]
        [InlineData("FILE:out.prn,2", 1)]
        [InlineData("DRV:", 1)]
        [InlineData("DRVX:", 1)]
        [InlineData("USB:a,b,c", 1)]
        [InlineData("USB:NoSuchModel,SN1", 1)]     // a model name the printer definitions lack
        [InlineData("BT: ", 1)]
        [InlineData("CLP:PRINTER=x", 1)]
        [InlineData("CLP:NAME=", 1)]
        [InlineData("COM32767:9600,n,8,1", 4)]     // no such port here
        [InlineData("DRV:NoSuchPrinter,doc", 4)]   // no spool folder for it
        [InlineData("DRVX:LabelQueue", 31)]        // no licence
        [InlineData("USB:SN1", 12)]                // USB needs Status4
        [InlineData("USB:GENERIC-203,SN1", 12)]
        [InlineData("LAN:127.0.0.1,1024,1025", 12)] // two ports need Status4
        [InlineData("CLP:NAME=Group/Printer,doc", 55)] // cloud printing is asynchronous only
        public void OpenPort_ParsesEachSettingForm(string sSetting, int nExpected)
        {
            // Every row also expects ClosePort to give 5, so none of these OpenPort results leaves
            // the port open. Malformed Settings give 1, while well-formed ones that still cannot
            // open give the other codes noted beside their rows.
            var oComponent = new MLComponent { Setting = sSetting, Timeout = 1 };

            Assert.Equal(nExpected, oComponent.OpenPort(0));
            Assert.Equal(5, oComponent.ClosePort());
        }

        [Fact]
        public void OpenPortAndClosePort_FollowThePortsState()
        {
            // A FILE Setting opens without any printer, so it shows the state codes alone: 3 for
            // opening an already open port and 5 for closing a closed one.
            string sPath = Path.GetTempFileName();
            var oComponent = new MLComponent { Setting = "FILE:" + sPath + ",0" };

            Assert.Equal(0, oComponent.OpenPort(0));
            Assert.Equal(3, oComponent.OpenPort(0));
            Assert.Equal(0, oComponent.ClosePort());
            Assert.Equal(5, oComponent.ClosePort());
            File.Delete(sPath);

            // nothing listens on the port
            var oListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port. Once the listener stops, connecting to
            // that number fails and OpenPort gives 4.
            oListener.Start();
            int nPort = ((System.Net.IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            oComponent.Setting = "LAN:127.0.0.1," + nPort;
            Assert.Equal(4, oComponent.OpenPort(0));
        }

        [Fact]
        public void Jobs_WithoutAnOpenPort_Give5()
        {
            // Jobs on a component that was never opened give 5. ExInput and ExInputCount give an
            // empty string and 0 instead. SendStringData returns the reply, so it throws
            // MLComponentException carrying Number 5.
            var oComponent = new MLComponent();
            byte[] aCommand = { 0x18 };
            string sStatus = string.Empty;

            Assert.Equal(5, oComponent.ExOutput("x"));
            Assert.Equal(5, oComponent.ExOutputB(ref aCommand));
            Assert.Equal(5, oComponent.GetStatus(ref sStatus));
            Assert.Equal(5, oComponent.Cut());
            Assert.Equal(5, oComponent.SendCancel());
            Assert.Equal("", oComponent.ExInput(0, 0));
            Assert.Equal(0, oComponent.ExInputCount());
            Assert.Equal(5, Assert.Throws<MLComponentException>(() => oComponent.SendStringData(0, "x", 1, "")).Number);
        }

        [Fact]
        public void ExOutput_EmptyCommandsAndANak()
        {
            using (var oPrinter = new PrinterStandIn(false) { Mode = PrinterStandIn.Modes.Nak })
            {
                MLComponent oComponent = ComponentTests.OpenLan(oPrinter);
                byte[] aEmpty = new byte[0];

                // An empty string gives 54 and an empty byte array gives 56; a real command
                // answered with NAK gives 11.
                Assert.Equal(54, oComponent.ExOutput(""));
                Assert.Equal(56, oComponent.ExOutputB(ref aEmpty));
                Assert.Equal(11, oComponent.ExOutput("\x02\x1BZ\x03"));
                oComponent.ClosePort();
            }
        }

        [Fact]
        public void SendStringData_WithoutAReply_ThrowsTheTimeout()
        {
            using (var oPrinter = new PrinterStandIn(false) { Mode = PrinterStandIn.Modes.Silent })
            {
                MLComponent oComponent = ComponentTests.OpenLan(oPrinter);

                // The printer stays silent, so the read waits out Timeout 1. The exception carries
                // Number 10 together with the HResult checked below.
                var oException = Assert.Throws<MLComponentException>(() => oComponent.SendStringData(0, "\x02Q\x03", 4, ""));
                oComponent.ClosePort();

                Assert.Equal(10, oException.Number);
                Assert.Equal(unchecked((int)0x8004020A), oException.HResult);
            }
        }

        [Fact]
        public void File_HasNoStatus_AndTakesRawCommands()
        {
            string sPath = Path.GetTempFileName();
            var oComponent = new MLComponent { Setting = "FILE:" + sPath + ",0" };
            string sStatus = string.Empty;

            Assert.Equal(0, oComponent.OpenPort(0));
            // GetStatus on a FILE port gives 55, while ExOutput writes the command bytes to the
            // file unchanged.
            Assert.Equal(55, oComponent.GetStatus(ref sStatus));
            Assert.Equal(0, oComponent.ExOutput("\x02\x1BZ\x03"));
            oComponent.ClosePort();

            Assert.Equal(new byte[] { 0x02, 0x1B, 0x5A, 0x03 }, File.ReadAllBytes(sPath));
            File.Delete(sPath);
        }
    }

    /// <summary>
    /// The layout-information jobs on the sample layout and on small layouts written here.
    /// </summary>
    public class ComponentLayoutTests
    {
        /// <summary>
        /// Serializes an MLFile with XmlSerializer into a new file in the temp folder. The GUID in
        /// "N" form gives each call its own name, and the returned path is used as LayoutFile.
        /// </summary>
        static string WriteLayout(MLFile oLayout)
        {
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mllayx");
            using (var oWriter = new StreamWriter(sPath))
            {
                new XmlSerializer(typeof(MLFile)).Serialize(oWriter, oLayout);
            }
            return sPath;
        }

        [Fact]
        public void SampleLayout_GivesItsPrinterAndInputFields()
        {
            var oComponent = new MLComponent { LayoutFile = LayoutFileTests.SampleLayoutPath() };
            int nCount = 0;
            object oFields = null;

            // The sample layout names GENERIC-203 and is not a colour layout. GetInputFields
            // reports one field, whose single entry starts with the field name Code followed by a
            // comma.
            Assert.Equal("GENERIC-203", oComponent.GetPrinter());
            Assert.False(oComponent.IsColorPrinter());
            Assert.Equal(0, oComponent.GetInputFields(ref nCount, ref oFields));
            Assert.Equal(1, nCount);
            Assert.StartsWith("Code,", Assert.Single((string[])oFields));
        }

        [Fact]
        public void SetPrnDataField_WritesTheFieldsColumn_AndDropsTheArray()
        {
            var oComponent = new MLComponent { LayoutFile = LayoutFileTests.SampleLayoutPath() };
            string[] aRows = { "1\tA", "2\tB" };

            // GetPrnDataArray hands out a copy, so changing aCopy leaves the stored rows equal to
            // aRows.
            Assert.Equal(0, oComponent.SetPrnDataArray(ref aRows));
            string[] aCopy = oComponent.GetPrnDataArray();
            aCopy[0] = "changed";
            Assert.Equal(aRows, oComponent.GetPrnDataArray());
            // SetPrnDataField writes into PrnData and drops the array, so GetPrnDataArray returns
            // null afterwards. A name that is not an input field gives 51.
            Assert.Equal(0, oComponent.SetPrnDataField("Code", "12345678"));
            Assert.Null(oComponent.GetPrnDataArray());
            Assert.Equal(51, oComponent.SetPrnDataField("Qty", "1"));     // not an input field
            Assert.Equal(51, oComponent.SetPrnDataField("None", "1"));
            // PrnData is split on tabs and line breaks, and its last non-empty piece is the value
            // just set.
            Assert.Equal("12345678", oComponent.PrnData.Split('\t', '\r', '\n').Last(s => s.Length > 0));
        }

        [Fact]
        public void HeaderAndTailLayouts_ResolveBesideTheLayout()
        {
            var oLayout = new MLFile { CreatorProductName = "MLV6", MLFileVersion = 9 };
            // Only a header is switched on, and HeaderFileName is a bare file name.
            oLayout.InputSettings.PrintOperationSettings.HeaderTailSettings.HasHeaderOutput = true;
            oLayout.InputSettings.PrintOperationSettings.HeaderTailSettings.HeaderFileName = "head.mllayx";
            var oComponent = new MLComponent { LayoutFile = WriteLayout(oLayout) };
            string sHeader = null;
            string sTail = null;

            // The bare header name resolves against the layout's folder, here the temp folder. The
            // tail is not switched on, so GetTailLayoutFile gives 51 and sets sTail to an empty
            // string.
            Assert.Equal(0, oComponent.GetHeaderLayoutFile(ref sHeader));
            Assert.Equal(Path.Combine(Path.GetTempPath(), "head.mllayx"), sHeader);
            Assert.Equal(51, oComponent.GetTailLayoutFile(ref sTail));
            Assert.Equal("", sTail);

            // With a layout path that does not exist, the header call gives 51 and GetPrinter
            // returns an empty string rather than throwing.
            oComponent.LayoutFile = Path.Combine(Path.GetTempPath(), "missing.mllayx");
            Assert.Equal(51, oComponent.GetHeaderLayoutFile(ref sHeader));
            Assert.Equal("", oComponent.GetPrinter());
        }

        [Fact]
        public void ColourLayout_NamesItsDriver_AndHasNoCut()
        {
            var oLayout = new MLFile { CreatorProductName = "MLV6", MLFileVersion = 9 };
            // For a colour layout, GetPrinter returns DriverName from ColorPrinterSettings.
            oLayout.DesignSettings.DeviceType = EnumDeviceType.ColorPrinter;
            oLayout.DesignSettings.ColorPrinterSettings.DriverName = "Colour Queue";
            string sPath = Path.GetTempFileName();
            var oComponent = new MLComponent { LayoutFile = WriteLayout(oLayout), Setting = "FILE:" + sPath + ",0" };

            Assert.Equal("Colour Queue", oComponent.GetPrinter());
            Assert.True(oComponent.IsColorPrinter());
            Assert.Equal(0, oComponent.OpenPort(0));
            // The FILE port opens normally, but Cut with a colour layout gives 55.
            Assert.Equal(55, oComponent.Cut());
            oComponent.ClosePort();
            File.Delete(sPath);
        }
    }
}
