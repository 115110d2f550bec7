/*
 * Wraps the SAS CLP transfer so that each request runs with a session ID kept per thread ID and
 * never throws. Run stores any exception in ErrorException, logs it and returns null. Session
 * requests go through Call. Call takes the stored session, authenticates first when there is none
 * or the caller asks to clear it, and then stores the next session ID the server hands back. A
 * failure drops the thread's session, so that thread's next request authenticates again.
 * SetTransferSettings has to run first, because every request uses m_oTransfer, which stays null
 * until then. ErrorException is one value for the whole instance and reflects its most recent
 * call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TELRIVIA.MLV5.Common.Transfer;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;

namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// SAS CLP 通信のアクセス層。スレッドID別にセッションIDをつなぎ、
    /// セッションが無い場合や bClearSession 指定時は認証し直す。
    /// 例外は投げず、ErrorException に保持して null を返す
    /// </summary>
    public class SasClpAccess
    {
        /// <summary>
        /// Shape of one server call: it receives the current session ID and returns the session ID
        /// to use next through the out parameter.
        /// </summary>
        private delegate T SessionCall<T>(string sSessionId, out string sNextSessionId);

        private SasClpTransfer m_oTransfer;
        /// <summary>
        /// Maps thread ID to session ID. Every read and write of the map happens under a lock on
        /// the map itself, and SetTransferSettings takes the same lock when it replaces the
        /// transfer.
        /// </summary>
        private readonly Dictionary<string, string> m_dctSessionId = new Dictionary<string, string>();

        /// <summary>
        /// 直近の呼び出しで発生した例外（正常時は null）
        /// </summary>
        public Exception ErrorException { get; private set; }

        public void SetSoftwareInfo(string sThreadId, string sSoftwareName, string sSoftwareVersion)
        {
            SasTransfer.SetSoftwareInfo(sThreadId, sSoftwareName, sSoftwareVersion);
        }

        public void RemoveSoftwareInfo(string sThreadId)
        {
            SasTransfer.RemoveSoftwareInfo(sThreadId);
        }

        /// <summary>
        /// 通信設定を作り直し、セッションを破棄する
        /// </summary>
        public void SetTransferSettings(SASConnectionSettings oSettings, ProxyInfoSettings oProxy)
        {
            lock (m_dctSessionId)
            {
                m_oTransfer = new SasClpTransfer(oSettings, oProxy, new DeviceInfo());
                // Emptying the map means the first request after new settings authenticates again,
                // whatever the thread.
                m_dctSessionId.Clear();
            }
        }

        public AuthenticateResponse Authenticate(string threadId, bool bForce)
        {
            // Uses Run rather than Call, because authentication manages its own session entry
            // instead of sending one.
            return Run(() => DoAuthenticate(threadId, bForce));
        }

        public PrintersResponse GetPrinterList(string threadId, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.GetPrinterList(threadId, sSessionId, out sNextSessionId));
        }

        public PrintersDeviceIdResponse GetPrinterJobList(string threadId, int deviceId, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.GetPrinterDetail(threadId, sSessionId, out sNextSessionId, deviceId));
        }

        public PrintRequestResponse PrintRequest(string threadId, int saveFile, int deviceId, string documentName, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.PrintRequest(threadId, sSessionId, out sNextSessionId, saveFile, deviceId, documentName));
        }

        public UploadCompleteResponse UploadCompleteRequest(string threadId, int printReqId, List<UploadCompleteResponseFileInfo> fileInfos, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.UploadCompleteRequest(threadId, sSessionId, out sNextSessionId, printReqId, fileInfos));
        }

        public PrintRequestCompleteResponse PrintRequestComplete(string threadId, int printReqId, int fileCount, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.PrintRequestComplete(threadId, sSessionId, out sNextSessionId, printReqId, fileCount));
        }

        public PrintPauseResponse PrintPause(string threadId, int deviceId, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.PrintPause(threadId, sSessionId, out sNextSessionId, deviceId));
        }

        public PrintResumeResponse PrintResume(string threadId, int deviceId, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.PrintResume(threadId, sSessionId, out sNextSessionId, deviceId));
        }

        public PrintCancelResponse PrintCancel(string threadId, int printReqId, bool bClearSession)
        {
            return Call(threadId, bClearSession, (string sSessionId, out string sNextSessionId) => m_oTransfer.PrintCancel(threadId, sSessionId, out sNextSessionId, printReqId));
        }

        /// <summary>
        /// ファイルアップロード（共有アクセス署名で認証するため、セッションは使わない）
        /// </summary>
        public HttpWebResponse UploadFile(string threadId, string directoryUrl, string filePath, bool bClearSession)
        {
            // Goes through Run only, so the session map is left as it was whether the upload
            // succeeds or fails.
            return Run(() => m_oTransfer.UploadFile(threadId, directoryUrl, filePath));
        }

        /// <summary>
        /// 認証する。新たに認証した場合はそのセッションIDを保持する
        /// </summary>
        private AuthenticateResponse DoAuthenticate(string threadId, bool bForce)
        {
            // The lock covers only this check. A forced call, or a thread with no entry, asks for
            // a new session. Example: a thread with a stored session and bForce false
            // authenticates with bNew false and keeps its stored ID.
            bool bNew;
            lock (m_dctSessionId)
            {
                bNew = bForce || !m_dctSessionId.ContainsKey(threadId);
            }
            AuthenticateResponse oResponse = m_oTransfer.Authenticate(threadId, bNew);
            if (bNew)
            {
                // Only a new authentication overwrites the stored session ID.
                SetSessionId(threadId, oResponse.NextSessionId);
            }
            return oResponse;
        }

        /// <summary>
        /// セッションIDを付けて呼び出し、次のセッションIDを保持する。失敗したらセッションを破棄する
        /// </summary>
        private T Call<T>(string threadId, bool bClearSession, SessionCall<T> oCall) where T : class
        {
            return Run(() =>
            {
                string sSessionId;
                lock (m_dctSessionId)
                {
                    // TryGetValue leaves sSessionId null when the thread has no entry, and the
                    // next check treats that as "authenticate first".
                    m_dctSessionId.TryGetValue(threadId, out sSessionId);
                }
                if (bClearSession || string.IsNullOrEmpty(sSessionId))
                {
                    // The forced authentication stores the new ID for this thread, and the request
                    // uses it at once. If authentication throws, the request is not sent and Run
                    // records the error.
                    sSessionId = DoAuthenticate(threadId, true).NextSessionId;
                }
                try
                {
                    string sNextSessionId;
                    T oResponse = oCall(sSessionId, out sNextSessionId);
                    // Stores whatever the server returned. A null or empty next ID makes this
                    // thread authenticate again on its next Call.
                    SetSessionId(threadId, sNextSessionId);
                    return oResponse;
                }
                catch
                {
                    // Removing the entry makes the next Call for this thread authenticate again.
                    // Rethrowing hands the exception to Run, which records it and returns null.
                    lock (m_dctSessionId)
                    {
                        m_dctSessionId.Remove(threadId);
                    }
                    throw;
                }
            });
        }

        private T Run<T>(Func<T> oFunc) where T : class
        {
            // Reset at the start of every call, so a success clears the error left by an earlier
            // failure.
            ErrorException = null;
            try
            {
                return oFunc();
            }
            catch (Exception ex)
            {
                ErrorException = ex;
                SasLog.OutputException(ex);
                return null;
            }
        }

        private void SetSessionId(string threadId, string sSessionId)
        {
            lock (m_dctSessionId)
            {
                // The indexer adds or overwrites, so each thread keeps only its latest ID.
                m_dctSessionId[threadId] = sSessionId;
            }
        }
    }
}
