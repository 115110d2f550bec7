/*
 * Base for SAS communication that holds one connection-and-proxy setting and one device info per
 * instance, and authenticates against SAS per caller-supplied thread ID. Software name and version
 * for the request headers live in a static table shared by every instance. SetSoftwareInfo for a
 * thread ID must therefore run before Authenticate for that ID, or the headers go out as empty
 * strings. Authentication responses are cached per instance and per thread ID, and a cached
 * response is returned until bForce asks for a fresh call.
 */
using System.Collections.Generic;

namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// SAS連携通信の基底（認証とソフトウェア情報）
    /// </summary>
    public class SasTransfer
    {
        /// <summary>
        /// スレッドID別のソフトウェア情報。通信設定の作り直しでも消えないよう static で持つ
        /// </summary>
        private static readonly Dictionary<string, (string HeaderSoftware, string HeaderSoftwareVersion)> m_dctSoftwareInfo = new Dictionary<string, (string, string)>();

        /// <summary>スレッドID別の認証レスポンス</summary>
        protected Dictionary<string, AuthenticateResponse> mDctAuthenticateResponse = new Dictionary<string, AuthenticateResponse>();
        /// <summary>デバイス情報</summary>
        protected DeviceInfo mDeviceInfo;
        /// <summary>通信設定</summary>
        protected SASTransferSettings SASTransferSettings;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="value">SAS連携設定.</param>
        /// <param name="proxy">プロキシ設定.</param>
        /// <param name="deviceInfo">デバイス情報.</param>
        public SasTransfer(SASConnectionSettings value, ProxyInfoSettings proxy, DeviceInfo deviceInfo)
        {
            SASTransferSettings = new SASTransferSettings { Connection = value, Proxy = proxy };
            mDeviceInfo = deviceInfo;
        }

        /// <summary>
        /// ソフトウェア情報を設定
        /// </summary>
        public static void SetSoftwareInfo(string threadId, string softwareName, string softwareVersion)
        {
            lock (m_dctSoftwareInfo)
            {
                m_dctSoftwareInfo[threadId] = (softwareName, softwareVersion);
            }
        }

        /// <summary>
        /// ソフトウェア情報を削除
        /// </summary>
        public static void RemoveSoftwareInfo(string threadId)
        {
            lock (m_dctSoftwareInfo)
            {
                m_dctSoftwareInfo.Remove(threadId);
            }
        }

        /// <summary>
        /// ソフトウェア情報を取得（未設定なら空）
        /// </summary>
        protected (string HeaderSoftware, string HeaderSoftwareVersion) GetSoftwareInfo(string threadId)
        {
            lock (m_dctSoftwareInfo)
            {
                (string HeaderSoftware, string HeaderSoftwareVersion) oInfo;
                return m_dctSoftwareInfo.TryGetValue(threadId, out oInfo) ? oInfo : (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// 認証する。bForce が false で認証済みなら保持している認証情報を返す
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="bForce">再認証するか.</param>
        public AuthenticateResponse Authenticate(string threadId, bool bForce)
        {
            // The lock covers only the cache lookup and the store, not the remote call, so lookups
            // for other thread IDs don't wait on a slow authentication.
            lock (mDctAuthenticateResponse)
            {
                if (!bForce && mDctAuthenticateResponse.ContainsKey(threadId))
                {
                    return mDctAuthenticateResponse[threadId];
                }
            }

            AuthenticateRequest request = new AuthenticateRequest();
            // The four login fields are assigned after SetValues, so these connection values are
            // what is sent, whatever SetValues fills in.
            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.company_id = SASTransferSettings.Connection.SasCompanyId;
            request.login_id = SASTransferSettings.Connection.LoginId;
            request.password = SASTransferSettings.Connection.Password;
            request.device_id = SASTransferSettings.Connection.DeviceId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId);
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // If this call throws, the store below never runs, so an earlier cached response for
            // the thread ID stays in place.
            AuthenticateResponse response = new SasApi() { ThreadId = threadId }.Authenticate(request);
            lock (mDctAuthenticateResponse)
            {
                mDctAuthenticateResponse[threadId] = response;
            }
            return response;
        }
    }
}
