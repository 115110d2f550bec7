/*
 * Loads a license file and verifies its XML signature against the built-in RSA public key. It then
 * deserializes the file into LicenseInformation and decodes its encoded user ID. A missing file,
 * an unopenable stream, or content that is not XML or not deserializable returns NotExistFile,
 * IoError or InvalidFormat with a null result. A failed signature check or user ID decode still
 * returns OK with the data, but with SetFalsificated called, so callers must inspect the data and
 * not just the result code.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;


namespace TELRIVIA.MLV5.Common.Authenticate
{
    /// <summary>
    /// 認証ファイル読み込みクラス
    /// </summary>
    class Reader : GeneratorBase
    {

        #region パブリック メソッド定義

        /// <summary>
        /// 認証ファイルを読み込みます。
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static App.Authenticate.EnumAuthenticateResult Read(string FilePath, out Data.LicenseInformation Data)
        {
            // Set first so every early return leaves the out parameter null; only the OK path
            // assigns it.
            Data = null;
            TELRIVIA.MLV5.Common.Data.LicenseInformation data = null;

            // 認証ファイルをオープン
            // 署名・デコードできないファイルはすべて認証情報破綻
            bool bInvalidData = true;

            // ファイル存在確認
            if (!System.IO.File.Exists(FilePath))
            {
                return App.Authenticate.EnumAuthenticateResult.NotExistFile;
            }

            // Catches failures opening the stream and reports IoError. The inner handlers already
            // return InvalidFormat for parse and deserialize errors.
            try
            {
                // RAWファイルを開く
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        // RAWファイルを認証情報ファイルとして XmlDocument 形式としてリードする
                        XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.Load(fs);

                        // 署名認証
                        try
                        {
                            // 署名情報認証
                            AuthenticateSignature(xmlDoc);

                            // エラーが発生しなければ、認証情報ファイル破綻は
                            // 「署名情報認証」をパスしたので、認証情報ファイルのエンコードユーザー情報の
                            // デコードエラーのみを対象とします。
                            bInvalidData = false;
                        }
                        catch
                        {
                            // Any signature failure, including a document with no Signature
                            // element, only sets the flag; reading continues so the data can still
                            // be returned and marked.
                            bInvalidData = true;
                        }
                    }
                    catch
                    {
                        // XMLとして読み込めないため、認証情報ファイル破綻
                        return App.Authenticate.EnumAuthenticateResult.InvalidFormat;
                    }

                    // XmlDocument.Load has consumed the stream, so the serializer section first
                    // rewinds it to the start before deserializing.
                    try
                    {
                        // 認証ファイルを読み込みオブジェクトを生成

                        // シーク位置をファイルの先頭に移動
                        fs.Seek(0, SeekOrigin.Begin);

                        // シリアライザを生成した上で、
                        XmlSerializer xmlSer = new XmlSerializer(typeof(TELRIVIA.MLV5.Common.Data.LicenseInformation));

                        // 認証情報オブジェクトを生成する
                        data = (TELRIVIA.MLV5.Common.Data.LicenseInformation)xmlSer.Deserialize(fs);
                    }
                    catch
                    {
                        // 認証情報ファイルフォーマットに異常があるため、認証情報ファイル破綻
                        return App.Authenticate.EnumAuthenticateResult.InvalidFormat;
                    }
                }
            }
            catch
            {
                // RAW入力エラー
                return App.Authenticate.EnumAuthenticateResult.IoError;
            }

            // エンコード文字列のデコード
            try
            {
                // The file holds the ID in EncodeUserID form; DecodeUserID checks its check
                // character and returns the plain text.
                data.UserID = DecodeUserID(data.UserID);
            }
            catch
            {
                data.UserID = string.Empty;

                // ユーザーIDのデコードに失敗したため、認証情報ファイルを破綻させる。
                bInvalidData = true;
            }

            // True when either the signature check or the user ID decode failed.
            if (bInvalidData == true)
            {
                // 認証破綻にマークアップ
                data.SetFalsificated();
            }

            // 返却
            Data = data;

            // OK means the file was read and parsed, not that its signature was valid; see the
            // SetFalsificated call above.
            return App.Authenticate.EnumAuthenticateResult.OK;
        }   // public static App.Authenticate.EnumAuthenticateResult Read(string FilePath, out Data.LicenseInformation Data)

        #endregion // パブリック メソッド定義



        #region プライベート メソッド定義

        /// <summary>
        /// 認証情報ファイルの署名認証を実施します。
        /// </summary>
        /// <param name="oXmlDoc"></param>
        private static void AuthenticateSignature(XmlDocument oXmlDoc)
        {
            // Provider loaded with only the public key, disposed once verification ends.
            using (RSACryptoServiceProvider rsaPub = new RSACryptoServiceProvider())
            {
                rsaPub.FromXmlString(GeneratorBase.SignaturePublicKey);

                // RSACryptoServiceProviderオブジェクトを使用して
                // SignedXmlオブジェクトを初期化する
                SignedXml oSignedXml = new SignedXml(oXmlDoc);

                oSignedXml.SigningKey = rsaPub;

                // 署名を検証する
                XmlNodeList nodeList = oXmlDoc.GetElementsByTagName("Signature");
                // Only the first Signature element is checked. With none, a null element reaches
                // LoadXml, which throws, and the caller treats that as a failed signature.
                oSignedXml.LoadXml((XmlElement)nodeList[0]);
                // A valid signature alone is not enough; it must also cover the whole document, or
                // unsigned parts could change while CheckSignature still passes.
                if (oSignedXml.CheckSignature(rsaPub) == false
                    || IsWholeDocumentSigned(oSignedXml, oXmlDoc) == false)
                {
                    throw new InvalidOperationException();
                }
            }
        }   // private static void AuthenticateSignature(XmlDocument oXmlDoc)

        /// <summary>
        /// 署名の参照がドキュメント全体を対象としているかを判定します。
        /// </summary>
        /// <param name="oSignedXml"></param>
        /// <param name="oXmlDoc"></param>
        /// <returns></returns>
        private static bool IsWholeDocumentSigned(SignedXml oSignedXml, XmlDocument oXmlDoc)
        {
            // A SignedInfo without references signs nothing, so it is rejected.
            if (oSignedXml.SignedInfo.References.Count < 1)
            {
                return false;
            }

            foreach (Reference oReference in oSignedXml.SignedInfo.References)
            {
                string sUri = oReference.Uri;
                if (sUri == null)
                {
                    return false;
                }
                // An empty URI refers to the whole containing document and is accepted; any other
                // URI must be a same-document "#id" that resolves to the root element.
                if (sUri.Length > 0)
                {
                    if (!sUri.StartsWith("#")
                        || oSignedXml.GetIdElement(oXmlDoc, sUri.Substring(1)) != oXmlDoc.DocumentElement)
                    {
                        return false;
                    }
                }
                foreach (Transform oTransform in oReference.TransformChain)
                {
                    // XPath and XSLT transforms can narrow or reshape the signed content, so a
                    // reference using either is not counted as covering the whole document.
                    if (oTransform is XmlDsigXPathTransform || oTransform is XmlDsigXsltTransform)
                    {
                        return false;
                    }
                }
            }
            // Reached only when every reference targets the whole document or its root and uses no
            // XPath or XSLT transform.
            return true;
        }   // private static bool IsWholeDocumentSigned(SignedXml oSignedXml, XmlDocument oXmlDoc)

        #endregion // プライベート メソッド定義

    }   // class Reader

}
