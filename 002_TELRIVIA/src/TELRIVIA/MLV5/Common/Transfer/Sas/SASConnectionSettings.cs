/*
 * Holds the connection target and account values; SASTransferSettings groups them with the proxy
 * settings that a Request carries. Address is the base that SasApi resolves relative API paths
 * against.
 */
namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// SAS連携設定（接続先とアカウント）
    /// </summary>
    public class SASConnectionSettings
    {
        /// <summary>接続先ベースアドレス</summary>
        public string Address { get; set; }
        /// <summary>企業ID</summary>
        public string SasCompanyId { get; set; }
        /// <summary>ログインID</summary>
        public string LoginId { get; set; }
        /// <summary>パスワード</summary>
        public string Password { get; set; }
        /// <summary>デバイスID</summary>
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// SAS通信設定（接続設定とプロキシ設定の組）
    /// </summary>
    public class SASTransferSettings
    {
        /// <summary>
        /// SasApi.Post reads both parts. A null Connection throws there, while a null Proxy means
        /// no proxy.
        /// </summary>
        public SASConnectionSettings Connection { get; set; }
        public ProxyInfoSettings Proxy { get; set; }
    }
}
