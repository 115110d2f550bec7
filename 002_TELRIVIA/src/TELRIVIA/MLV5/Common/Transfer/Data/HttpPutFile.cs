/*
 * Uploads one local file as a block blob with an HTTP PUT to a signed URL. SetRequest must be
 * called before Execute. Execute reads the whole file into memory, logs and sends the request, and
 * returns the response for success and for HTTP error statuses alike. The response is closed
 * before it is returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using TELRIVIA.MLV5.Common.Transfer.Sas;

namespace TELRIVIA.MLV5.Common.Transfer.Data
{
    /// <summary>
    /// ファイルアップロード（PUT）リクエスト
    /// </summary>
    public class HttpPutFileRequest : Request
    {
        /// <summary>アップロードするローカルファイル</summary>
        public string LocalFilePath { get; set; }
        /// <summary>アップロード先URL（共有アクセス署名付き）</summary>
        [JsonIgnore]
        public string UploadUrl { get; set; }
    }

    /// <summary>
    /// ファイルを BlockBlob として PUT する。エラーステータスも例外にせずレスポンスとして返す
    /// </summary>
    public class HttpPutFile
    {
        private HttpPutFileRequest m_oRequest;

        /// <summary>ログ出力用スレッドID</summary>
        public string ThreadId { get; set; }

        public void SetRequest(HttpPutFileRequest oRequest)
        {
            m_oRequest = oRequest;
        }

        /// <summary>
        /// アップロードを実行する。レスポンスは閉じてから返す（StatusCode は読める）
        /// </summary>
        public HttpWebResponse Execute()
        {
            byte[] byData = System.IO.File.ReadAllBytes(m_oRequest.LocalFilePath);

            HttpWebRequest oHttpRequest = (HttpWebRequest)WebRequest.Create(m_oRequest.UploadUrl);
            oHttpRequest.Method = "PUT";
            // Settings comes from Request.SetValues. If it or its Proxy is null, Proxy is set to
            // null, which means no proxy is used at all.
            oHttpRequest.Proxy = m_oRequest.Settings?.Proxy?.CreateProxy();
            oHttpRequest.Headers["x-ms-blob-type"] = "BlockBlob";
            oHttpRequest.ContentLength = byData.Length;
            // This dictionary only feeds the log; it repeats the header already set on the
            // request.
            Dictionary<string, string> dctHeader = new Dictionary<string, string> { { "x-ms-blob-type", "BlockBlob" } };
            SasLog.OutputHttpRequest(oHttpRequest, dctHeader, m_oRequest, ThreadId, typeof(HttpPutFile));

            HttpWebResponse oHttpResponse;
            try
            {
                using (Stream oStream = oHttpRequest.GetRequestStream())
                {
                    oStream.Write(byData, 0, byData.Length);
                }
                oHttpResponse = (HttpWebResponse)oHttpRequest.GetResponse();
                SasLog.OutputSuccessfulHttpResponse(oHttpResponse, null, null, ThreadId, typeof(HttpPutFile));
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                oHttpResponse = (HttpWebResponse)ex.Response;
                SasLog.OutputErrorHttpResponse(oHttpResponse, null, null, ThreadId, typeof(HttpPutFile));
            }
            // After Close the caller can still read StatusCode and the headers, but not the body.
            oHttpResponse.Close();
            return oHttpResponse;
        }
    }
}
