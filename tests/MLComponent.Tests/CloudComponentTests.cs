using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CloudStandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The CLP port through MLComponent against the cloud stand-in (its address in the fixture's
    /// MLComponentSettings.xml). CLP runs in asynchronous mode only, so results arrive as events.
    /// </summary>
    [Collection("Cloud")]
    public class CloudComponentTests
    {
        /// <summary>
        /// Company, login id and password in that order; a wrong password or another company
        /// replaces the default where a test needs it.
        /// </summary>
        const string Account = "SAS:C100,alice,secret";
        readonly CloudFixture m_oCloud;

        public CloudComponentTests(CloudFixture oCloud)
        {
            m_oCloud = oCloud;
        }

        static MLComponent NewComponent(string sSetting, string sCloudAuthSettings = Account)
        {
            return new MLComponent { Setting = sSetting, CloudAuthSettings = sCloudAuthSettings };
        }

        /// <summary>
        /// Waits up to 20 seconds for one event result and fails the test if none arrives.
        /// </summary>
        static int Next(BlockingCollection<int> oResults)
        {
            Assert.True(oResults.TryTake(out int nResult, 20000), "no event");
            return nResult;
        }

        CloudStandIn.PrintRequest LastJob()
        {
            return m_oCloud.Service.PrintRequests.Values.OrderBy(p => p.Id).Last();
        }

        /// <summary>
        /// The blob name is the page number padded to six digits, an underscore and the document
        /// name; page 2 of a.txt is 000002_a.txt.
        /// </summary>
        byte[] Page(CloudStandIn.PrintRequest oJob, int nPage)
        {
            return m_oCloud.Service.Blobs[CloudService.BlobPath(oJob, string.Format("{0:D6}_{1}", nPage, oJob.DocumentName))];
        }

        [Fact]
        public void OpenPort_RefusesSyncModeAndBadCloudSettings()
        {
            // No CloudAuthSettings are set yet. OpenPort(0) gives 55. OpenPort(1) gives 13 both
            // without settings and with the password missing, and 14 with this proxy setting.
            // CloudAPIResult stays empty after all of these.
            var oComponent = new MLComponent { Setting = "CLP:NAME=/HQ/Line1/P2" };

            Assert.Equal(55, oComponent.OpenPort(0));
            Assert.Equal(13, oComponent.OpenPort(1));
            oComponent.CloudAuthSettings = "SAS:C100,alice";
            Assert.Equal(13, oComponent.OpenPort(1));
            oComponent.CloudAuthSettings = Account;
            oComponent.CloudAuthProxy = "PROXY:2,proxy.local";
            Assert.Equal(14, oComponent.OpenPort(1));
            Assert.Equal(string.Empty, oComponent.CloudAPIResult);
        }

        [Fact]
        public void OpenPort_WithAWrongPassword_Gives220AndTheServiceAnswer()
        {
            var oComponent = NewComponent("CLP:NAME=/HQ/Line1/P2", "SAS:C100,alice,wrong");

            // A wrong password gives 220, and CloudAPIResult carries the service answer as JSON
            // with Code and Message.
            Assert.Equal(220, oComponent.OpenPort(1));

            JObject oResult = JObject.Parse(oComponent.CloudAPIResult);
            Assert.Equal("401", (string)oResult["Code"]);
            Assert.Equal("The company, login id or password is wrong.", (string)oResult["Message"]);
        }

        [Fact]
        public void OpenPort_ForAnAccountWithoutTheEdition_Gives222()
        {
            // The fixture grants the edition only to C100, so the C200 account gets 222.
            Assert.Equal(222, NewComponent("CLP:DEVICEID=101", "SAS:C200,bob,secret").OpenPort(1));
        }

        [Fact]
        public void OpenPort_OnAPrinterNamedWithoutGroup_FindsItByName()
        {
            // A name with no group still finds device 101, and the text after the comma becomes
            // the document name.
            var oComponent = NewComponent("CLP:NAME=/P1,a.txt");

            Assert.Equal(0, oComponent.OpenPort(1));
            // Opening and closing with no output is still expected to leave a request at the
            // service.
            Assert.Equal(0, oComponent.ClosePort());

            Assert.Equal(101, LastJob().DeviceId);
            Assert.Equal("a.txt", LastJob().DocumentName);
        }

        [Fact]
        public void ExOutputCutSendCancel_UploadAPageEach_AndClosePortQueuesTheRequest()
        {
            var oComponent = NewComponent("CLP:NAME=/HQ/Line1/P2");
            oComponent.LayoutFile = LayoutFileTests.SampleLayoutPath();
            var oExOutput = new BlockingCollection<int>();
            var oCut = new BlockingCollection<int>();
            var oCancel = new BlockingCollection<int>();
            var oStatus = new BlockingCollection<int>();
            oComponent.ExOutputStatus += n => oExOutput.Add(n);
            oComponent.CutStatus += n => oCut.Add(n);
            oComponent.CancelStatus += n => oCancel.Add(n);
            oComponent.RecvStatus += (s, n) => oStatus.Add(n);

            Assert.Equal(0, oComponent.OpenPort(1));
            // Each call returns 0 at once, and its real result comes through its event, read right
            // after. GetStatus is expected to report 55 through RecvStatus.
            Assert.Equal(0, oComponent.ExOutput("\x02\u001BA\u001BZ\x03"));
            Assert.Equal(0, Next(oExOutput));
            Assert.Equal(0, oComponent.Cut());
            Assert.Equal(0, Next(oCut));
            Assert.Equal(0, oComponent.SendCancel());
            Assert.Equal(0, Next(oCancel));
            string sStatus = string.Empty;
            Assert.Equal(0, oComponent.GetStatus(ref sStatus));
            Assert.Equal(55, Next(oStatus));
            Assert.Equal(0, oComponent.ClosePort());

            CloudStandIn.PrintRequest oJob = LastJob();
            Assert.Equal(201, oJob.DeviceId);
            // The setting names no document, and the request's name is expected to end in
            // _QRSample.mllayx.
            Assert.EndsWith("_QRSample.mllayx", oJob.DocumentName);
            Assert.Equal("queued", oJob.Status);
            // Three pages: the ExOutput data, the frame sent by Cut, and the single CAN byte 0x18
            // sent by SendCancel.
            Assert.Equal(3, oJob.ConfirmedFiles.Count);
            Assert.Equal(Encoding.ASCII.GetBytes("\x02\u001BA\u001BZ\x03"), Page(oJob, 1));
            Assert.Equal(Encoding.ASCII.GetBytes("\x02\u001BA\u001BCT1\u001BZ\x03"), Page(oJob, 2));
            Assert.Equal(new byte[] { 0x18 }, Page(oJob, 3));
        }

        [Fact]
        public void Output_UploadsTheLayoutsCommandBytes_RaisesOutputStatus_AndClosePortQueuesThem()
        {
            // The same layout and PrnData are first written to a FILE port, which captures the
            // command bytes the CLP port should upload.
            string sFile = Path.GetTempFileName();
            var oFile = new MLComponent { Setting = "FILE:" + sFile + ",0", LayoutFile = LayoutFileTests.SampleLayoutPath(), PrnData = "2\t12345678" };
            Assert.Equal(0, oFile.OpenPort(0));
            Assert.Equal(0, oFile.Output());
            Assert.Equal(0, oFile.ClosePort());
            byte[] byCommands = File.ReadAllBytes(sFile);
            File.Delete(sFile);
            Assert.Contains("12345678", Encoding.ASCII.GetString(byCommands));
            var oComponent = NewComponent("CLP:DEVICEID=201,print.txt");
            oComponent.LayoutFile = LayoutFileTests.SampleLayoutPath();
            oComponent.PrnData = "2\t12345678";
            oComponent.JobName = "job7";
            var oStatus = new BlockingCollection<string>();
            // The handler records job name and result, so a finished Output for job7 reads job7:0.
            oComponent.OutputStatus += (nStatusID, sJobName, nResult) => oStatus.Add(sJobName + ":" + nResult);

            Assert.Equal(0, oComponent.OpenPort(1));
            Assert.Equal(0, oComponent.Output());
            Assert.True(oStatus.TryTake(out string sStatus, 20000), "no event");
            Assert.Equal("job7:0", sStatus);
            Assert.Equal(0, oComponent.ClosePort());

            CloudStandIn.PrintRequest oJob = LastJob();
            Assert.Equal("queued", oJob.Status);
            // Joining pages 1 to the confirmed count in order must give exactly the captured
            // bytes, however many pages Output used.
            Assert.Equal(byCommands, Enumerable.Range(1, oJob.ConfirmedFiles.Count).SelectMany(n => Page(oJob, n)));
        }

        [Fact]
        public void ClosePort_OnARequestCanceledAtTheService_Fails()
        {
            var oComponent = NewComponent("CLP:NAME=/HQ/P1,canceled.txt");
            Assert.Equal(0, oComponent.OpenPort(1));

            LastJob().Status = "canceled";

            Assert.Equal(6, oComponent.ClosePort());
        }

        [Fact]
        public void APrinterTheServiceNoLongerKnows_Gives903_AndThePortStaysOpen()
        {
            // Run outside xunit's synchronization context: after 903 the port stays open and its
            // worker keeps running, which xunit would otherwise wait for.
            Task.Run(() =>
            {
                // Device 101 is removed from the first company's root group and put back at index
                // 0 in finally, so other tests sharing the fixture still find P1.
                Group oGroup = m_oCloud.Service.Companies[0].root;
                Device oP1 = oGroup.devices.Single(d => d.clp_device_id == 101);
                var oComponent = NewComponent("CLP:NAME=/HQ/P1,gone.txt");
                var oExOutput = new BlockingCollection<int>();
                oComponent.ExOutputStatus += n => oExOutput.Add(n);
                Assert.Equal(0, oComponent.OpenPort(1));
                try
                {
                    oGroup.devices.Remove(oP1);
                    // Another component's look-up of an unknown printer renews the shared printer list.
                    Assert.Equal(4, NewComponent("CLP:NAME=/HQ/P9").OpenPort(1));

                    Assert.Equal(0, oComponent.ExOutput("\x02\u001BA\u001BZ\x03"));
                    // After the printer list no longer holds P1, ExOutput still returns 0, its
                    // event gives 903, ClosePort gives 903 as well, and a second OpenPort on the
                    // open port gives 3.
                    Assert.Equal(903, Next(oExOutput));
                    Assert.Equal(903, oComponent.ClosePort());
                    Assert.Equal(3, oComponent.OpenPort(1));
                }
                finally
                {
                    oGroup.devices.Insert(0, oP1);
                }
            }).GetAwaiter().GetResult();
        }
    }
}
