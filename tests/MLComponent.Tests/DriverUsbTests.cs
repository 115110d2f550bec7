using System;
using System.IO;
using System.Text;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The DRV and USB transports against their native stand-ins (README, "Stand-ins").
    /// </summary>
    public class DriverUsbTests
    {
        [Fact]
        public void Driver_SpoolsTheDocumentIntoThePrintersFolder()
        {
            string sPrinter = "LabelPrinter-" + Guid.NewGuid().ToString("N");
            string sFolder = Path.Combine(Path.GetTempPath(), "mlspool", sPrinter);
            Directory.CreateDirectory(sFolder);
            try
            {
                var oDriver = new CommunicationDriver(sPrinter) { SpoolDocumentName = "job1" };
                oDriver.Open();
                Assert.Equal(Communication.Communication_Success, oDriver.Output(new byte[] { 0x02, 0x41, 0x42, 0x43, 0x03 }, 1));
                Assert.Equal(Communication.Communication_Success, oDriver.Output(new byte[] { 0x18 }, 1));
                Assert.Equal(Communication.Communication_unsupported, oDriver.GetStatus(out byte[] aStatus));
                Assert.True(oDriver.Close());

                string sFile = Assert.Single(Directory.GetFiles(sFolder, "*_job1.raw"));
                Assert.Equal(new byte[] { 0x02, 0x41, 0x42, 0x43, 0x03, 0x18 }, File.ReadAllBytes(sFile));
            }
            finally
            {
                Directory.Delete(sFolder, true);
            }
        }

        [Fact]
        public void Driver_UnknownPrinter_OpenFails()
        {
            var oDriver = new CommunicationDriver("NoSuchPrinter-" + Guid.NewGuid().ToString("N"));

            var oException = Assert.Throws<CommunicationException>(() => oDriver.Open());
            // CommunicationDriver gives -4 for every failure to open (OpenPort: 4)
            Assert.Equal(-4, oException.ErrorCode);
            Assert.Equal(Communication.Communication_ErrorOpen, oDriver.Output(new byte[] { 0x18 }, 1));
        }

        [Theory]
        [InlineData(PrinterStandIn.Modes.Ack, Communication.Communication_Success)]
        [InlineData(PrinterStandIn.Modes.Nak, Communication.Communication_ErrorReceivedNak)]
        public void UsbStatus4_OutputAndStatusThroughTheDevice(PrinterStandIn.Modes eMode, int nExpected)
        {
            using (var oPrinter = new PrinterStandIn(true) { Mode = eMode, Status = "00A0000000000000000000025" })
            {
                string sTty = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
                oPrinter.ServeSerial(sTty);
                SetUsbDevice(sTty, "0001", "SN12345");
                try
                {
                    var oUsb = new CommunicationUsb("0001", "sn12345") { Protocol = Communication.Protocols.Status4, TimeOut = 3000 };
                    oUsb.Open();

                    Assert.Equal(nExpected, oUsb.Output(new byte[] { 0x02, 0x41, 0x03 }, 1));
                    Assert.Equal(Communication.Communication_Success, oUsb.GetStatus(out byte[] aStatus));
                    Assert.True(oUsb.Close());
                    Assert.Equal("00A0000000000000000000025", Encoding.ASCII.GetString(aStatus));
                    Assert.Equal(new byte[] { 0x02, 0x41, 0x03, PrinterStandIn.ENQ }, oPrinter.Received);
                }
                finally
                {
                    SetUsbDevice(null, null, null);
                }
            }
        }

        [Fact]
        public void Usb_UnknownDevice_OpenFails()
        {
            SetUsbDevice("/dev/null", "0001", "SN12345");
            try
            {
                var oUsb = new CommunicationUsb("0002", null) { Protocol = Communication.Protocols.Status4 };

                var oException = Assert.Throws<CommunicationException>(() => oUsb.Open());
                Assert.Equal(Communication.Communication_ErrorOpen, oException.ErrorCode);
                Assert.Equal(Communication.Communication_ErrorOpen, oUsb.Output(new byte[] { 0x18 }, 1));
            }
            finally
            {
                SetUsbDevice(null, null, null);
            }
        }

        /// <summary>The one USB printer that the stand-in enumerates (null: none)</summary>
        private static void SetUsbDevice(string sTty, string sProductId, string sSerialNo)
        {
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_TTY", sTty);
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_PID", sProductId);
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_SERIAL", sSerialNo);
        }
    }
}
