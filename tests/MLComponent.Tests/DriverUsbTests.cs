using System;
using System.IO;
using TELRIVIA.MLV5.Common.Component;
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
            Assert.Equal(Communication.Communication_ErrorReceiveTimeOut, oException.ErrorCode);
            Assert.Equal(Communication.Communication_ErrorOpen, oDriver.Output(new byte[] { 0x18 }, 1));
        }
    }
}
