/*
 * Sends SAS API calls as JSON POSTs and turns the replies into typed response objects. Post builds
 * the URL from the request's connection address, sets the headers and proxy, then logs and sends
 * the serialized request. ReadResponse deserializes the reply body, fills in the status and next
 * session ID, and logs it. An HTTP error status is returned as a result if the caller listed it;
 * otherwise it becomes a SasException carrying the parsed error body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// SAS API 呼び出しの共通処理。すべて JSON の POST で、パスは接続先アドレスからの相対
    /// </summary>
    public class SasApi
    {
        /// <summary>ログ出力用スレッドID</summary>
        public string ThreadId { get; set; }

        /// <summary>
        /// 認証
        /// </summary>
        public AuthenticateResponse Authenticate(AuthenticateRequest oRequest)
        {
            // No accepted statuses are passed, so every HTTP error from authentication is thrown
            // as SasException.
            return Post<AuthenticateResponse>("api/v1/auth/token", oRequest);
        }

        /// <summary>
        /// リクエストを送信し、レスポンスを得る。
        /// nAcceptedStatus にないエラーステータスは SasException、応答が無い場合は WebException
        /// </summary>
        protected TResponse Post<TResponse>(string sPath, Request oRequest, params int[] nAcceptedStatus) where TResponse : ResponseBase, new()
        {
            string sAddress = oRequest.Settings.Connection.Address;
            // Without a trailing slash, the Uri constructor would replace the last segment of the
            // base path. For example, an address ending in "/base" plus "api/v1/auth/token"
            // resolves to "/base/api/v1/auth/token" rather than "/api/v1/auth/token".
            Uri oUri = new Uri(new Uri(sAddress.EndsWith("/") ? sAddress : sAddress + "/"), sPath);
            HttpWebRequest oHttpRequest = (HttpWebRequest)WebRequest.Create(oUri);
            oHttpRequest.Method = "POST";
            oHttpRequest.ContentType = "application/json; charset=utf-8";
            oHttpRequest.Proxy = oRequest.Settings.Proxy?.CreateProxy();

            Dictionary<string, string> dctHeader = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(oRequest.AccessToken))
            {
                dctHeader.Add("Authorization", "Bearer " + oRequest.AccessToken);
            }
            dctHeader.Add("X-Session-Id", oRequest.SessionId);
            dctHeader.Add("X-Software", oRequest.HeaderSoftware);
            dctHeader.Add("X-Software-Version", oRequest.HeaderSoftwareVersion);
            // Null or empty values are skipped, so a missing session ID or software header is
            // simply not sent. The full dictionary, empty entries included, still goes to the log.
            foreach (KeyValuePair<string, string> oHeader in dctHeader.Where(h => !string.IsNullOrEmpty(h.Value)))
            {
                oHttpRequest.Headers[oHeader.Key] = oHeader.Value;
            }

            // Json.NET serializes the request, so JsonIgnore and internal members stay out of the
            // body.
            byte[] byBody = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(oRequest));
            SasLog.OutputHttpRequest(oHttpRequest, dctHeader, oRequest, ThreadId, typeof(TResponse));
            try
            {
                using (Stream oStream = oHttpRequest.GetRequestStream())
                {
                    oStream.Write(byBody, 0, byBody.Length);
                }
                using (HttpWebResponse oHttpResponse = (HttpWebResponse)oHttpRequest.GetResponse())
                {
                    return ReadResponse<TResponse>(oHttpResponse, true);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (HttpWebResponse oHttpResponse = (HttpWebResponse)ex.Response)
                {
                    // An accepted status is read as a normal TResponse with Status set, so callers
                    // can branch on it. Any other status is parsed as ErrorResponse.
                    if (nAcceptedStatus.Contains((int)oHttpResponse.StatusCode))
                    {
                        return ReadResponse<TResponse>(oHttpResponse, false);
                    }
                    ErrorResponse oError = ReadResponse<ErrorResponse>(oHttpResponse, false);
                    throw new SasException(ex, oError);
                }
            }
        }

        /// <summary>
        /// レスポンス本体を読み込み、ステータスとセッションIDを設定してログに出力する
        /// </summary>
        private T ReadResponse<T>(HttpWebResponse oHttpResponse, bool bSuccess) where T : new()
        {
            string sBody;
            using (StreamReader oReader = new StreamReader(oHttpResponse.GetResponseStream(), Encoding.UTF8))
            {
                sBody = oReader.ReadToEnd();
            }
            T oResult;
            try
            {
                // Malformed JSON gives default, and any null result is replaced by new T(), so
                // callers always receive an object.
                oResult = JsonConvert.DeserializeObject<T>(sBody);
            }
            catch (JsonException)
            {
                oResult = default(T);
            }
            if (oResult == null)
            {
                oResult = new T();
            }

            string sNextSessionId = oHttpResponse.Headers["X-Session-Id"];
            // Status is set for both result kinds, so the HTTP code is known even when the body
            // did not parse. Only ResponseBase also receives the session ID.
            if (oResult is ResponseBase oResponse)
            {
                oResponse.Status = (int)oHttpResponse.StatusCode;
                oResponse.NextSessionId = sNextSessionId;
            }
            else if (oResult is ErrorResponse oError)
            {
                oError.Status = (int)oHttpResponse.StatusCode;
            }

            Dictionary<string, string> dctHeader = new Dictionary<string, string> { { "X-Session-Id", sNextSessionId } };
            if (bSuccess)
            {
                SasLog.OutputSuccessfulHttpResponse(oHttpResponse, dctHeader, oResult, ThreadId, typeof(T));
            }
            else
            {
                SasLog.OutputErrorHttpResponse(oHttpResponse, dctHeader, oResult, ThreadId, typeof(T));
            }
            return oResult;
        }
    }
}
