/*
 * Runs MLComponent end to end over DRV and USB Setting strings. Each test gives the component a
 * layout and print data, then calls OpenPort, Output, GetStatus, SendCancel and ClosePort. It
 * checks each return code and the exact bytes that reach the printer's spool folder or the served
 * serial device. The USB tests share state through three environment variables written by
 * SetUsbDevice. Each of those tests clears them in a finally block, so the next test starts with
 * no device.
 */
using System;
using System.IO;
using System.Text;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The DRV and USB ports through MLComponent against their native stand-ins (README, "Stand-ins").
    /// The USB device is named by process-wide environment variables, hence one collection.
    /// </summary>
    [Collection("DriverUsb")]
    public class DriverUsbTests
    {
        /// <summary>The label of the sample layout (GENERIC-203) for the print data "2\t12345678"</summary>
        const string SampleLabel = "\u0002\u001BA\u001BA3H+000V+000\u001B%0\u001BH0040\u001BV0030\u001B2D30,M,04,M,00\u001BDN0008,12345678\u001BQ000002\u001BZ\u0003";

        [Fact]
        public void Driver_OpenPortOutputSendCancel_SpoolsTheLabelIntoThePrintersFolder()
        {
            // The GUID suffix gives each run its own printer name and folder, so files from
            // another run cannot match *_job1.raw and break Assert.Single below.
            string sPrinter = "LabelPrinter-" + Guid.NewGuid().ToString("N");
            string sFolder = Path.Combine(Path.GetTempPath(), "mlspool", sPrinter);
            // The spool folder for this printer name exists before the port is opened, and the
            // finally block deletes it together with everything spooled into it.
            Directory.CreateDirectory(sFolder);
            try
            {
                // The part after the comma, job1, appears in the spooled file's name, which is
                // what the *_job1.raw pattern below matches.
                var oComponent = new MLComponent { Setting = "DRV:" + sPrinter + ",job1", LayoutFile = LayoutFileTests.SampleLayoutPath(), PrnData = "2\t12345678" };
                string sStatus = string.Empty;

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.Output());
                // On the DRV port GetStatus is expected to return 55, not 0, and the sequence
                // still goes on to SendCancel and ClosePort.
                Assert.Equal(55, oComponent.GetStatus(ref sStatus));
                Assert.Equal(0, oComponent.SendCancel());
                Assert.Equal(0, oComponent.ClosePort());

                // Assert.Single checks that exactly one file was spooled and returns its path.
                string sFile = Assert.Single(Directory.GetFiles(sFolder, "*_job1.raw"));
                // The file holds the label from Output followed by the CAN byte (0x18) from
                // SendCancel, in call order.
                Assert.Equal(SampleLabel + "\u0018", File.ReadAllText(sFile));
            }
            finally
            {
                Directory.Delete(sFolder, true);
            }
        }

        [Fact]
        public void Driver_UnknownPrinter_OpenPortGives4()
        {
            // No folder is created for this random name, and OpenPort is expected to give 4.
            var oComponent = new MLComponent { Setting = "DRV:NoSuchPrinter-" + Guid.NewGuid().ToString("N") };

            Assert.Equal(4, oComponent.OpenPort(0));
            // ClosePort after an OpenPort that failed gives 5 rather than 0.
            Assert.Equal(5, oComponent.ClosePort());
        }

        /// <summary>
        /// The enumerated device is found by model name, by serial number, and by model plus a
        /// lower-case serial, so the serial match is expected to ignore case.
        /// </summary>
        [Theory]
        [InlineData("USB:GENERIC-203")]
        [InlineData("USB:SN12345")]
        [InlineData("USB:GENERIC-203,sn12345")]
        public void UsbStatus4_OpenPortByModelOrSerial_OutputExOutputGetStatusSendCancel(string sSetting)
        {
            // GetStatus must hand back this 25-character status unchanged, as asserted below.
            using (var oPrinter = new PrinterStandIn(true) { Status = "00A0000000000000000000025" })
            {
                // A unique path under the temp folder where the printer serves its serial side;
                // SetUsbDevice then points the enumeration at it.
                string sTty = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
                oPrinter.ServeSerial(sTty);
                // Set before the component is built, with the product id and serial that the three
                // settings above resolve to.
                SetUsbDevice(sTty, "0001", "SN12345");
                try
                {
                    // Status4 is needed here; with Status3, UsbStatus3_OpenPortGives12 shows that
                    // OpenPort gives 12.
                    var oComponent = new MLComponent { Setting = sSetting, Protocol = Protocols.Status4, LayoutFile = LayoutFileTests.SampleLayoutPath(), PrnData = "2\t12345678" };
                    string sStatus = string.Empty;

                    Assert.Equal(0, oComponent.OpenPort(0));
                    Assert.Equal(0, oComponent.Output());
                    Assert.Equal(0, oComponent.ExOutput("\u0002A\u0003"));
                    Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                    Assert.Equal(0, oComponent.SendCancel());
                    Assert.Equal(0, oComponent.ClosePort());

                    Assert.Equal("00A0000000000000000000025", sStatus);
                    // The device receives, in call order: the label from Output, the ExOutput
                    // bytes unchanged, ENQ (0x05) from GetStatus and CAN (0x18) from SendCancel.
                    Assert.Equal(SampleLabel + "\u0002A\u0003\u0005\u0018", Encoding.ASCII.GetString(oPrinter.Received));
                }
                finally
                {
                    // Cleared in finally, so a failing assertion cannot leave a device visible to
                    // later tests.
                    SetUsbDevice(null, null, null);
                }
            }
        }

        [Fact]
        public void UsbStatus3_OpenPortGives12()
        {
            var oComponent = new MLComponent { Setting = "USB:GENERIC-203", Protocol = Protocols.Status3 };

            Assert.Equal(12, oComponent.OpenPort(0));
        }

        [Theory]
        [InlineData("USB:GENERIC-203")]
        [InlineData("USB:SN99999")]
        public void Usb_UnknownDevice_OpenPortGives4(string sSetting)
        {
            // The only device has product id 0002, not the 0001 that GENERIC-203 resolved to
            // above, and its serial is not SN99999, so neither setting matches and OpenPort gives
            // 4.
            SetUsbDevice("/dev/null", "0002", "SN12345");
            try
            {
                var oComponent = new MLComponent { Setting = sSetting, Protocol = Protocols.Status4 };

                Assert.Equal(4, oComponent.OpenPort(0));
            }
            finally
            {
                SetUsbDevice(null, null, null);
            }
        }

        [Fact]
        public void UsbStatus4_NakToTheOutput_GivesErrorReceivedNak()
        {
            // Through MLComponent only SendCancel sends to USB with the ACK check on, and the printer
            // answers CAN with ACK or not at all: the NAK is judged here, on the port itself
            using (var oPrinter = new PrinterStandIn(true) { Mode = PrinterStandIn.Modes.Nak })
            {
                string sTty = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
                oPrinter.ServeSerial(sTty);
                SetUsbDevice(sTty, "0001", "SN12345");
                try
                {
                    // Built directly with product id 0001 and no serial, outside MLComponent;
                    // TimeOut bounds the wait for the printer's reply.
                    var oUsb = new CommunicationUsb("0001", null) { Protocol = Communication.Protocols.Status4, TimeOut = 3000 };
                    oUsb.Open();

                    // In Nak mode the printer answers the frame with NAK, which Output reports as
                    // Communication_ErrorReceivedNak; Close still succeeds afterwards.
                    Assert.Equal(Communication.Communication_ErrorReceivedNak, oUsb.Output(new byte[] { 0x02, 0x41, 0x03 }, 1));
                    Assert.True(oUsb.Close());
                }
                finally
                {
                    SetUsbDevice(null, null, null);
                }
            }
        }

        /// <summary>The one USB printer that the stand-in enumerates (null: none)</summary>
        private static void SetUsbDevice(string sTty, string sProductId, string sSerialNo)
        {
            // Passing null deletes each variable, which leaves nothing to enumerate.
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_TTY", sTty);
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_PID", sProductId);
            Environment.SetEnvironmentVariable("MLCOMPONENT_USB_SERIAL", sSerialNo);
        }
    }
}
