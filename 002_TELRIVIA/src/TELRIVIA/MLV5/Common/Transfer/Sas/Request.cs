/*
 * Base for SAS requests. Header-only values are marked JsonIgnore, so only subclass fields such as
 * the authentication fields go into the JSON body. SetValues must be called before sending,
 * because SasApi.Post and HttpPutFile read Settings for the address and proxy.
 */
using Newtonsoft.Json;

namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// SAS リクエストの基底。JSON 本体に載らない項目は HTTP ヘッダーで送る
    /// </summary>
    public class Request
    {
        private SASTransferSettings m_oSettings;

        /// <summary>Authorization: Bearer</summary>
        [JsonIgnore]
        public string AccessToken { get; set; }
        /// <summary>X-Session-Id</summary>
        [JsonIgnore]
        public string SessionId { get; set; }
        /// <summary>X-Software</summary>
        [JsonIgnore]
        public string HeaderSoftware { get; set; }
        /// <summary>X-Software-Version</summary>
        [JsonIgnore]
        public string HeaderSoftwareVersion { get; set; }

        /// <summary>
        /// Internal, so Json.NET's default contract leaves it out of the request body.
        /// </summary>
        internal SASTransferSettings Settings
        {
            get { return m_oSettings; }
        }

        /// <summary>
        /// 通信設定を設定する
        /// </summary>
        public void SetValues(SASTransferSettings oSettings, DeviceInfo oDeviceInfo)
        {
            // oDeviceInfo is not kept; only the transfer settings are stored.
            m_oSettings = oSettings;
        }
    }

    /// <summary>
    /// SAS レスポンスの基底。Status は HTTP ステータス、NextSessionId は X-Session-Id ヘッダー
    /// </summary>
    public class ResponseBase
    {
        [JsonIgnore]
        public int Status { get; set; }
        [JsonIgnore]
        public string NextSessionId { get; set; }
    }

    /// <summary>
    /// 認証リクエスト
    /// </summary>
    public class AuthenticateRequest : Request
    {
        public string company_id { get; set; }
        public string login_id { get; set; }
        public string password { get; set; }
        public string device_id { get; set; }
    }

    /// <summary>
    /// 認証レスポンス
    /// </summary>
    public class AuthenticateResponse : ResponseBase
    {
        /// <summary>
        /// Maps the JSON field access_token. Status and NextSessionId from the base are filled from
        /// the HTTP response, not from the body.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        public int edition { get; set; }
    }
}
