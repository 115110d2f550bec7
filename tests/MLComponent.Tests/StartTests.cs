/*
 * Exercises the licence check and two kinds of logging. AuthenticateTests writes licence files
 * into a temporary folder and passes each to Authenticate with one fixed key, checking the refusal
 * codes; it also calls DoValidate directly on LicenseInformation objects. ComponentLogTests runs
 * in the "Cloud" collection and reads log files from that fixture's LogFolder. The SAS test runs
 * two writers at the same time in separate application domains and checks that every marked line
 * appears exactly once.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using TELRIVIA.MLV5.Common.App.Authenticate;
using TELRIVIA.MLV5.Common.Data;
using TELRIVIA.MLV5.Common.Transfer;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The licence check (Authenticate: Reader.Read, then LicenseInformation.DoValidate with the key
    /// and the application name; OpenPort with DRVX). Only refusals: no key, no signed licence, no
    /// OK asserted.
    /// </summary>
    public class AuthenticateTests : IDisposable
    {
        const string Key = "0f8fad5b-d9cb-469f-a165-70867728950e";
        const string Licence = "<LicenseInformation><FileVersion>1</FileVersion><UserID>x</UserID><Application>MLComponent</Application></LicenseInformation>";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, created in
        /// the constructor and removed in Dispose.
        /// </summary>
        readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));

        public AuthenticateTests()
        {
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the .lic files the helper wrote.
            Directory.Delete(m_sFolder, true);
        }

        int Authenticate(MLComponent oComponent, string sFileName, string sContent)
        {
            string sPath = Path.Combine(m_sFolder, sFileName);
            // With null content nothing is written, so the path names a file that does not exist;
            // the first assertion uses this.
            if (sContent != null)
            {
                File.WriteAllText(sPath, sContent);
            }
            return oComponent.Authenticate(Key, sPath);
        }

        [Fact]
        public void Authenticate_RefusesEachFile_AndDrvxStaysUnlicensed()
        {
            // The DRVX setting makes the final OpenPort depend on the outcome of the licence
            // checks.
            var oComponent = new MLComponent { Setting = "DRVX:LabelQueue" };

            // Signed over the whole document, but with a throwaway key instead of the maker's.
            var oDoc = new XmlDocument();
            oDoc.LoadXml(Licence);
            // A fresh 1024-bit RSA key is made each run, so the signature is valid XML-DSig but
            // matches no fixed key.
            using (var oKey = new RSACryptoServiceProvider(1024))
            {
                var oSigned = new SignedXml(oDoc) { SigningKey = oKey };
                // The empty URI covers the whole document, and the enveloped transform leaves the
                // Signature element itself out of the digest, so appending it afterwards keeps the
                // signature valid.
                var oReference = new Reference("");
                oReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                oSigned.AddReference(oReference);
                oSigned.ComputeSignature();
                // GetXml returns an element owned by another XmlDocument, so it must be imported
                // before AppendChild.
                oDoc.DocumentElement.AppendChild(oDoc.ImportNode(oSigned.GetXml(), true));
            }

            // The file was never written, and the result is 32.
            Assert.Equal(32, Authenticate(oComponent, "MLComponent.lic", null));
            // Text that is not XML and a document with the wrong root element both give 34.
            Assert.Equal(34, Authenticate(oComponent, "text.lic", "not xml"));
            Assert.Equal(34, Authenticate(oComponent, "other.lic", "<Other />"));
            // A well-formed licence gives 35 whether it is unsigned or signed with the throwaway
            // key.
            Assert.Equal(35, Authenticate(oComponent, "unsigned.lic", Licence));
            Assert.Equal(35, Authenticate(oComponent, "foreign.lic", oDoc.OuterXml));
            // After every refusal, OpenPort(0) returns 31.
            Assert.Equal(31, oComponent.OpenPort(0));
        }

        [Fact]
        public void DoValidate_RefusesExpiredTrialWrongKeyWrongApplicationAndColour()
        {
            // An expiration date of today already counts as expired for a trial.
            var oTrial = new LicenseInformation { UserID = Key, IsTrial = true, ExpirationDate = DateTime.Today };
            Assert.Equal(EnumAuthenticateResult.Expired, oTrial.DoValidate(Key, "MLComponent"));

            var oLicence = new LicenseInformation { UserID = Key, AllowColorLayout = false };
            // A different GUID and a string that is not a GUID both give MismatchedKey.
            Assert.Equal(EnumAuthenticateResult.MismatchedKey, oLicence.DoValidate(Guid.NewGuid().ToString(), "MLComponent"));
            Assert.Equal(EnumAuthenticateResult.MismatchedKey, oLicence.DoValidate("not a key", "MLComponent"));
            // The key is upper-cased and the application name differs, and the result is
            // MismatchedApplication, not MismatchedKey.
            Assert.Equal(EnumAuthenticateResult.MismatchedApplication, oLicence.DoValidate(Key.ToUpperInvariant(), "MLWebComponent"));
            // The overload taking a flag asks for colour layout, which AllowColorLayout = false
            // refuses.
            Assert.Equal(EnumAuthenticateResult.NotAllowColorLayout, oLicence.DoValidate(true));
        }
    }

    /// <summary>
    /// The log lines, switched on by the cloud fixture's MLComponentSettings.xml (same collection).
    /// </summary>
    [Collection("Cloud")]
    public class ComponentLogTests
    {
        readonly CloudFixture m_oCloud;

        public ComponentLogTests(CloudFixture oCloud)
        {
            m_oCloud = oCloud;
        }

        [Fact]
        public void IsLog_WritesALinePerCall()
        {
            // GetTempFileName gives a unique path, and putting it in the setting lets the test
            // pick its own log file out of those the fixture's folder collects.
            string sPath = Path.GetTempFileName();
            var oComponent = new MLComponent { Setting = "FILE:" + sPath + ",1" };
            string sStatus = string.Empty;

            oComponent.OpenPort(0);
            oComponent.GetStatus(ref sStatus);
            oComponent.ClosePort();
            // A second ClosePort on a closed port is logged with 5 instead of 0.
            oComponent.ClosePort();
            File.Delete(sPath);

            // Exactly one log file may contain the path, and each of its lines is cut after the
            // first tab so the leading field is not compared.
            string[] aLines = Directory.GetFiles(m_oCloud.LogFolder, "MLComponent_*.log")
                .Select(File.ReadAllLines).Single(a => a.Any(s => s.Contains(sPath)))
                .Select(s => s.Substring(s.IndexOf('\t') + 1)).ToArray();
            // The lines are in call order, and each starts with the call's name followed by the
            // value it produced.
            Assert.Equal(new[] { "OpenPort\t0\tFILE:" + sPath + ",1\tStatus3\t3", "GetStatus\t55\t", "ClosePort\t0", "ClosePort\t5" }, aLines);
        }

        /// <summary>
        /// Writes 200 SAS log lines, each "System.Exception: &lt;marker&gt;_&lt;n&gt;"; the marker is the
        /// application domain's data "Marker".
        /// </summary>
        static void WriteSasLines()
        {
            string sMarker = (string)AppDomain.CurrentDomain.GetData("Marker");
            for (int n = 0; n < 200; n++)
            {
                SasLog.OutputException(new Exception(sMarker + "_" + n));
            }
        }

        [Fact]
        public void SasLog_TwoLoadsWritingToOneFolderAtOnce_LoseNoLine()
        {
            // A second load of the component in its own application domain stands for a second
            // process logging to the same folder (named mutexes are shared across domains).
            string sMarker = Guid.NewGuid().ToString("N");
            // ApplicationBase points at the folder holding SasLog's assembly, so the new domain
            // can load the component.
            AppDomain oDomain = AppDomain.CreateDomain("SasLog", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(new Uri(typeof(SasLog).Assembly.EscapedCodeBase).LocalPath) });
            try
            {
                // The data must be set before the callbacks run, because WriteSasLines reads it
                // inside whichever domain it runs in.
                oDomain.SetData("Marker", sMarker + "B");
                // The second load's first line, so that both write their lines at the same time.
                oDomain.DoCallBack(() => SasLog.OutputException(new Exception("SasLog loaded")));
                AppDomain.CurrentDomain.SetData("Marker", sMarker + "A");
                // The other domain is entered on a separate thread, so both 200-line loops write
                // at once.
                var oThread = new Thread(() => oDomain.DoCallBack(WriteSasLines));
                oThread.Start();
                WriteSasLines();
                oThread.Join();
            }
            finally
            {
                // Unloading in finally keeps a failed callback from leaving the domain loaded.
                AppDomain.Unload(oDomain);
            }

            // Only lines with this run's GUID count; each is cut to start at the marker and then
            // sorted.
            string[] aLines = Directory.GetFiles(m_oCloud.LogFolder, "MLComponent_SAS_*.log").SelectMany(File.ReadAllLines)
                .Where(s => s.Contains(sMarker)).Select(s => s.Substring(s.LastIndexOf(sMarker))).OrderBy(s => s).ToArray();
            // The expected list is 400 entries, A_0 to A_199 and B_0 to B_199, sorted the same
            // way, so any lost, duplicated or garbled line fails.
            Assert.Equal(new[] { "A", "B" }.SelectMany(s => Enumerable.Range(0, 200).Select(n => sMarker + s + "_" + n)).OrderBy(s => s).ToArray(), aLines);
        }
    }
}
