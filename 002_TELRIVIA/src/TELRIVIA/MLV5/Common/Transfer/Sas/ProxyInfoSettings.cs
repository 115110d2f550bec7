/*
 * Proxy settings for outgoing requests; CreateProxy turns them into an IWebProxy according to the
 * selected type.
 */
using System.Net;

namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// プロキシ種別
    /// </summary>
    public enum ProxyTypes
    {
        None = 0,
        System = 1,
        Manual = 2,
    }

    /// <summary>
    /// プロキシ設定
    /// </summary>
    public class ProxyInfoSettings
    {
        public ProxyTypes ProxyType { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPortNumber { get; set; }
        public bool ProxyAuthenticationEnabled { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }

        /// <summary>
        /// 通信に使うプロキシを作成する。None は null（環境のプロキシも使わない）
        /// </summary>
        public IWebProxy CreateProxy()
        {
            switch (ProxyType)
            {
                case ProxyTypes.System:
                    // Uses the proxy configured in the Windows system settings.
                    return WebRequest.GetSystemWebProxy();
                case ProxyTypes.Manual:
                    // ProxyAddress is the host and ProxyPortNumber the port. Credentials are
                    // attached only when authentication is enabled; otherwise none are sent.
                    WebProxy oProxy = new WebProxy(ProxyAddress, ProxyPortNumber);
                    if (ProxyAuthenticationEnabled)
                    {
                        oProxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword);
                    }
                    return oProxy;
                default:
                    // None, or any undefined value, gives null. The request code assigns it
                    // directly, which disables any proxy.
                    return null;
            }
        }
    }
}
