using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using CloudStandIn;
using TELRIVIA.MLV5.Common.CloudPrinter;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The cloud stand-in on a free loopback port, its address and the SAS log switched on through
    /// MLComponentSettings.xml beside the component assembly.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public readonly CloudService Service;
        public readonly string SasAddress;
        /// <summary>
        /// A unique folder under the temp path; it takes the SAS log and the files that Upload
        /// writes, and Dispose deletes it with its contents.
        /// </summary>
        public readonly string LogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string m_sSettingsFile;

        public CloudFixture()
        {
            // The build folder, not the shadow copy: SasLog reads the settings from there too.
            string sBinFolder = Path.GetDirectoryName(new Uri(typeof(SasClpController).Assembly.EscapedCodeBase).LocalPath);
            // Start returns the service itself, and its BaseAddress goes into the settings file
            // below.
            Service = new CloudService(Path.Combine(sBinFolder, "cloud.json")).Start();
            // The accounts of cloud.json hold no plan that allows the component; only the tests grant it.
            Service.Companies.Single(oCompany => oCompany.company_id == "C100").edition = (int)EnumMLClpAuthAccServiceEditionCode.ProPlus;
            Directory.CreateDirectory(LogFolder);
            m_sSettingsFile = Path.Combine(sBinFolder, "MLComponentSettings.xml");
            File.WriteAllText(m_sSettingsFile, "<MLComponentSettings><IsLog>true</IsLog><LogFolder>" + LogFolder + "</LogFolder><SasAddress>" + Service.BaseAddress + "</SasAddress></MLComponentSettings>");
            using (FileStream oStream = File.OpenRead(m_sSettingsFile))
            {
                // Read back through the same settings type, so SasAddress is the address as the
                // component's deserializer sees it.
                SasAddress = ((MLComponentSettings)new XmlSerializer(typeof(MLComponentSettings)).Deserialize(oStream)).SasAddress;
            }
        }

        /// <summary>
        /// Sets the account on the controller and a new thread id with its software name.
        /// </summary>
        public string SignIn(string sCompanyId = "C100", string sLoginId = "alice", string sPassword = "secret")
        {
            // The controller is one shared instance, so each SignIn replaces its account and
            // connection settings for every later call.
            SasClpController oSas = SasClpController.GetInstance;
            oSas.SetTransferSettings(
                new SASConnectionSettings { Address = SasAddress, SasCompanyId = sCompanyId, LoginId = sLoginId, Password = sPassword, DeviceId = "-1" },
                new ProxyInfoSettings { ProxyType = ProxyTypes.None });
            // Each SignIn takes a new thread id and registers software named MLCMP_ plus that id,
            // which the service's tokens are checked against later.
            string sThreadId = oSas.GetSasThreadIdRandomCharacter();
            oSas.SetSoftwareInfo(sThreadId, "MLCMP_" + sThreadId, "MLCMP1.0");
            return sThreadId;
        }

        public void Dispose()
        {
            // The service is stopped first, then the settings file and the log folder with
            // everything in it are deleted.
            Service.Dispose();
            File.Delete(m_sSettingsFile);
            Directory.Delete(LogFolder, true);
        }
    }

    [CollectionDefinition("Cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }

    [Collection("Cloud")]
    public class SasClpControllerTests
    {
        readonly CloudFixture m_oCloud;
        readonly SasClpController m_oSas = SasClpController.GetInstance;

        public SasClpControllerTests(CloudFixture oCloud)
        {
            m_oCloud = oCloud;
        }

        /// <summary>
        /// Uses the newest PrintRequestResponse, so PrintRequest must come first. It writes the
        /// bytes to a file, uploads it to the request's directory URL plus file name plus
        /// signature, and expects 201 Created. It then reports the file with the MD5 of the local
        /// copy.
        /// </summary>
        string Upload(string sThreadId, string sFileName, byte[] byData)
        {
            PrintRequestResponse oRequest = m_oSas.Data.PrintRequestResponse;
            string sPath = Path.Combine(m_oCloud.LogFolder, sFileName);
            File.WriteAllBytes(sPath, byData);
            m_oSas.UploadFile(sThreadId, oRequest.directory_url + sFileName + oRequest.shared_access_signature, sPath);
            Assert.Equal(HttpStatusCode.Created, m_oSas.Data.UploadFileResponse.StatusCode);
            m_oSas.UploadCompleteRequest(sThreadId, oRequest.print_req_id, new List<UploadCompleteResponseFileInfo> { new UploadCompleteResponseFileInfo { file_name = sFileName, md5_checksum = CheckSum.MD5(sPath) } });
            return sPath;
        }

        [Fact]
        public void SignIn_GivesTheEditionAndListsTheSoftware()
        {
            string sThreadId = m_oCloud.SignIn();

            AuthenticateResponse oResponse = m_oSas.Autenticate(sThreadId);

            Assert.Equal(200, oResponse.Status);
            Assert.Equal((int)EnumMLClpAuthAccServiceEditionCode.ProPlus, oResponse.edition);
            Assert.Contains(m_oCloud.Service.Tokens.Values, t => t.Software == "MLCMP_" + sThreadId);
            // The response is expected in the first SAS log file, and the password is expected
            // nowhere in it.
            string sLog = File.ReadAllText(Path.Combine(m_oCloud.LogFolder, "MLComponent_SAS_1.log"));
            Assert.Contains("AuthenticateResponse", sLog);
            Assert.DoesNotContain("secret", sLog);
        }

        [Fact]
        public void SignIn_RefusesAWrongPasswordAndReportsAnotherEdition()
        {
            // A wrong password throws SasException carrying status 401 and a non-empty detail
            // message.
            SasException oEx = Assert.Throws<SasException>(() => m_oSas.Autenticate(m_oCloud.SignIn(sPassword: "wrong")));
            Assert.Equal(401, oEx.ErrorResponse.Status);
            Assert.NotEmpty(oEx.DetailMessage);

            // Only C100 is granted ProPlus by the fixture, so bob's account at C200 reports
            // another edition.
            Assert.NotEqual((int)EnumMLClpAuthAccServiceEditionCode.ProPlus, m_oSas.Autenticate(m_oCloud.SignIn("C200", "bob")).edition);
        }

        [Fact]
        public void PrinterList_HasGroupPathsAndDropsOlderDuplicateLogins()
        {
            m_oSas.GetPrintersOnlyPrinterList(m_oCloud.SignIn(), true);

            // Printers are listed with their group paths, and the account list is expected to hold
            // one entry each for devices 101 and 201.
            Assert.Equal(new[] { "HQ/P1", "HQ/Line1/P2" }, m_oSas.Data.Printers.OrderBy(p => p.DeviceId).Select(p => p.GroupName + "/" + p.PrinterName));
            Assert.Equal(new[] { 101, 201 }, m_oSas.Data.SasClpDataDeviceIdAndAccountList.Select(a => a.DeviceId).OrderBy(n => n));
        }

        [Fact]
        public void PrintRequest_WithTwoPagesUploaded_IsQueuedWithTwoFilesOnClose()
        {
            string sThreadId = m_oCloud.SignIn();
            m_oSas.PrintRequest(sThreadId, 1, 201, "label doc.txt");
            int nPrintReqId = m_oSas.Data.PrintRequestResponse.print_req_id;

            Upload(sThreadId, "000001_label doc.txt", new byte[] { 0x02, 0x1B, 0x41 });
            Assert.Equal(200, m_oSas.Data.UploadCompleteResponse.Status);
            Upload(sThreadId, "000002_label doc.txt", new byte[] { 0x1B, 0x5A, 0x03 });
            // Reporting 3 files when two were confirmed gets 202; reporting 2 gets 200 and leaves
            // the request queued.
            m_oSas.PrintRequestComplete(sThreadId, nPrintReqId, 3);
            Assert.Equal(202, m_oSas.Data.PrintRequestCompleteResponse.Status);
            m_oSas.PrintRequestComplete(sThreadId, nPrintReqId, 2);

            Assert.Equal(200, m_oSas.Data.PrintRequestCompleteResponse.Status);
            CloudStandIn.PrintRequest oJob = m_oCloud.Service.PrintRequests[nPrintReqId];
            Assert.Equal("queued", oJob.Status);
            Assert.Equal(2, oJob.ConfirmedFiles.Count);
            Assert.Equal(new byte[] { 0x1B, 0x5A, 0x03 }, m_oCloud.Service.Blobs[CloudService.BlobPath(oJob, "000002_label doc.txt")]);
        }

        [Fact]
        public void UploadComplete_AfterAnMd5Mismatch_NamesTheFileAndTakesItAgain()
        {
            string sThreadId = m_oCloud.SignIn();
            m_oSas.PrintRequest(sThreadId, 1, 101, "retry.txt");
            // With CorruptNextPut set, the upload itself still returns Created, but completing it
            // gets 400 naming the file. Uploading the same file again completes with 200.
            m_oCloud.Service.CorruptNextPut = true;

            Upload(sThreadId, "000001_retry.txt", new byte[] { 0x02, 0x03 });
            Assert.Equal(400, m_oSas.Data.UploadCompleteResponse.Status);
            Assert.Equal("000001_retry.txt", m_oSas.Data.UploadCompleteResponse.error_file_name);

            Upload(sThreadId, "000001_retry.txt", new byte[] { 0x02, 0x03 });
            Assert.Equal(200, m_oSas.Data.UploadCompleteResponse.Status);
        }

        [Fact]
        public void PauseAndResume_SwitchThePrinter()
        {
            string sThreadId = m_oCloud.SignIn();

            m_oSas.PrintPause(sThreadId, 101);
            Assert.Equal((int)HttpStatusCodeClp.NORMAL, m_oSas.Data.PrintPauseResponse.Status);
            // GetPrinterJobs refreshes the device's entry in Data, which shows the pause as 1 and
            // the resume as 0.
            m_oSas.GetPrinterJobs(sThreadId, 101);
            Assert.Equal(1, m_oSas.Data.PrintersDeviceIdResponse(101).pause_status);

            m_oSas.PrintResume(sThreadId, 101);
            Assert.Equal((int)HttpStatusCodeClp.NORMAL, m_oSas.Data.PrintResumeResponse.Status);
            m_oSas.GetPrinterJobs(sThreadId, 101);
            Assert.Equal(0, m_oSas.Data.PrintersDeviceIdResponse(101).pause_status);
        }

        [Fact]
        public void Cancel_TakesTheJobOffThePrinter()
        {
            string sThreadId = m_oCloud.SignIn();
            m_oSas.PrintRequest(sThreadId, 1, 101, "cancel.txt");
            int nPrintReqId = m_oSas.Data.PrintRequestResponse.print_req_id;
            m_oSas.GetPrinterJobs(sThreadId, 101);
            // The new request is listed among device 101's jobs until PrintCancel returns 200,
            // after which it is gone.
            Assert.Contains(m_oSas.Data.PrintersDeviceIdResponse(101).print_reqs, r => r.print_req_id == nPrintReqId);

            m_oSas.PrintCancel(sThreadId, nPrintReqId);

            Assert.Equal(200, m_oSas.Data.PrintCancelResponse.Status);
            m_oSas.GetPrinterJobs(sThreadId, 101);
            Assert.DoesNotContain(m_oSas.Data.PrintersDeviceIdResponse(101).print_reqs, r => r.print_req_id == nPrintReqId);
        }

        [Fact]
        public void StaleSession_FailsWith401ThenSignsInAgain()
        {
            string sThreadId = m_oCloud.SignIn();
            m_oSas.GetPrinterJobs(sThreadId, 101);
            m_oCloud.Service.ExpireSessions();

            // After ExpireSessions the first call throws with 401, and the next call succeeds with
            // no access exception left on the controller.
            Assert.Equal(401, Assert.Throws<SasException>(() => m_oSas.GetPrinterJobs(sThreadId, 101)).ErrorResponse.Status);
            m_oSas.GetPrinterJobs(sThreadId, 101);
            Assert.Null(m_oSas.GetSasAccessException);

            m_oCloud.Service.ExpireSessions();
            // With the third argument true, the first call after an expiry is expected to succeed
            // without throwing.
            m_oSas.GetPrinterJobs(sThreadId, 101, true);
            Assert.Null(m_oSas.GetSasAccessException);
        }
    }
}
