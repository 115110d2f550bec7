using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using TELRIVIA.MLV5.Common.App.Authenticate;
using TELRIVIA.MLV5.Common.Authenticate;
using TELRIVIA.MLV5.Common.Data;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The licence check (Authenticate: Reader.Read, then LicenseInformation.DoValidate with the key
    /// and the application name). Only refusals: no key, no signed licence, no OK asserted.
    /// </summary>
    public class AuthenticateTests : IDisposable
    {
        const string Key = "0f8fad5b-d9cb-469f-a165-70867728950e";
        const string Licence = "<LicenseInformation><FileVersion>1</FileVersion><UserID>x</UserID><Application>MLComponent</Application></LicenseInformation>";
        readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));

        public AuthenticateTests()
        {
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_sFolder, true);
        }

        EnumAuthenticateResult Authenticate(string sFileName, string sContent)
        {
            string sPath = Path.Combine(m_sFolder, sFileName);
            if (sContent != null)
            {
                File.WriteAllText(sPath, sContent);
            }
            LicenseInformation oData;
            EnumAuthenticateResult eResult = Reader.Read(sPath, out oData);
            return eResult == EnumAuthenticateResult.OK ? oData.DoValidate(Key, "MLComponent") : eResult;
        }

        [Fact]
        public void Read_MissingFile_IsNotExistFile()
        {
            Assert.Equal(EnumAuthenticateResult.NotExistFile, Authenticate("MLComponent.lic", null));
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("<Other />")]
        public void Read_NoLicenceDocument_IsInvalidFormat(string sContent)
        {
            Assert.Equal(EnumAuthenticateResult.InvalidFormat, Authenticate("MLComponent.lic", sContent));
        }

        [Fact]
        public void Read_UnsignedOrForeignSigned_IsFalsificated()
        {
            Assert.Equal(EnumAuthenticateResult.Falsificated, Authenticate("unsigned.lic", Licence));

            // Signed over the whole document, but with a throwaway key instead of the maker's.
            var oDoc = new XmlDocument();
            oDoc.LoadXml(Licence);
            using (var oKey = new RSACryptoServiceProvider(1024))
            {
                var oSigned = new SignedXml(oDoc) { SigningKey = oKey };
                var oReference = new Reference("");
                oReference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                oSigned.AddReference(oReference);
                oSigned.ComputeSignature();
                oDoc.DocumentElement.AppendChild(oDoc.ImportNode(oSigned.GetXml(), true));
            }
            Assert.Equal(EnumAuthenticateResult.Falsificated, Authenticate("foreign.lic", oDoc.OuterXml));
        }

        [Fact]
        public void DoValidate_RefusesExpiredTrialWrongKeyWrongApplicationAndColour()
        {
            var oTrial = new LicenseInformation { UserID = Key, IsTrial = true, ExpirationDate = DateTime.Today };
            Assert.Equal(EnumAuthenticateResult.Expired, oTrial.DoValidate(Key, "MLComponent"));

            var oLicence = new LicenseInformation { UserID = Key, AllowColorLayout = false };
            Assert.Equal(EnumAuthenticateResult.MismatchedKey, oLicence.DoValidate(Guid.NewGuid().ToString(), "MLComponent"));
            Assert.Equal(EnumAuthenticateResult.MismatchedKey, oLicence.DoValidate("not a key", "MLComponent"));
            Assert.Equal(EnumAuthenticateResult.MismatchedApplication, oLicence.DoValidate(Key.ToUpperInvariant(), "MLWebComponent"));
            Assert.Equal(EnumAuthenticateResult.NotAllowColorLayout, oLicence.DoValidate(true));
        }
    }
}
