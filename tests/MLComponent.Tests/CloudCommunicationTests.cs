using System.Linq;
using CloudStandIn;
using TELRIVIA.MLV5.Common.Component;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    [Collection("Cloud")]
    public class CommunicationCloudPrinterTests
    {
        readonly CloudFixture m_oCloud;

        public CommunicationCloudPrinterTests(CloudFixture oCloud)
        {
            m_oCloud = oCloud;
        }

        CloudStandIn.PrintRequest LastJob()
        {
            return m_oCloud.Service.PrintRequests.Values.OrderBy(p => p.Id).Last();
        }

        [Fact]
        public void OpenOutputClose_LeavesTheJobQueuedWithEveryPage()
        {
            // Printer P2 in group HQ/Line1 with -1 resolves to device 201, as checked below.
            var oClp = new CommunicationCloudPrinter("label.txt", "P2", "HQ/Line1", -1, m_oCloud.SignIn());
            oClp.Open();
            // Each Output call becomes one page file, named by its six-digit number and the
            // document name, so these two calls give 000001_label.txt and 000002_label.txt.
            Assert.Equal(Communication.Communication_Success, oClp.Output(new byte[] { 0x02, 0x1B, 0x41 }, 0));
            Assert.Equal(Communication.Communication_Success, oClp.Output(new byte[] { 0x1B, 0x5A, 0x03 }, 0));

            Assert.True(oClp.Close());

            CloudStandIn.PrintRequest oJob = LastJob();
            Assert.Equal(201, oJob.DeviceId);
            Assert.Equal("queued", oJob.Status);
            Assert.Equal(new[] { "000001_label.txt", "000002_label.txt" }, oJob.ConfirmedFiles.OrderBy(s => s));
        }

        [Fact]
        public void OpenAndClose_RecordTheServiceStatus()
        {
            var oClp = new CommunicationCloudPrinter("status.txt", string.Empty, string.Empty, 101, m_oCloud.SignIn());

            oClp.Open();
            // The service answer code is recorded after Open and again after Close.
            Assert.Equal("200", oClp.CloudAPIResult.Code);
            Assert.Equal(Communication.Communication_Success, oClp.Output(new byte[] { 0x02, 0x03 }, 0));
            Assert.True(oClp.Close());
            Assert.Equal("200", oClp.CloudAPIResult.Code);
        }

        [Fact]
        public void Output_AfterAnMd5Mismatch_UploadsThePageAgain()
        {
            var oClp = new CommunicationCloudPrinter("retry.txt", string.Empty, string.Empty, 101, m_oCloud.SignIn());
            oClp.Open();
            // With CorruptNextPut set, Output is still expected to succeed and the stored page to
            // hold the sent bytes.
            m_oCloud.Service.CorruptNextPut = true;

            Assert.Equal(Communication.Communication_Success, oClp.Output(new byte[] { 0x02, 0x03 }, 0));

            Assert.Equal(new byte[] { 0x02, 0x03 }, m_oCloud.Service.Blobs[CloudService.BlobPath(LastJob(), "000001_retry.txt")]);
            Assert.True(oClp.Close());
            Assert.Equal("queued", LastJob().Status);
        }

        [Fact]
        public void Open_ForAnUnknownPrinter_FailsAndSaysSo()
        {
            // An unknown printer name makes Open throw and leaves CloudPrinterFound false.
            var oClp = new CommunicationCloudPrinter("label.txt", "P9", string.Empty, -1, m_oCloud.SignIn());

            Assert.Throws<CommunicationException>(() => oClp.Open());
            Assert.False(oClp.CloudPrinterFound);
        }
    }
}
