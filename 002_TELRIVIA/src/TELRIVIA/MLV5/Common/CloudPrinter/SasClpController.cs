/*
 * Runs the SAS Clever Print calls of the shared _access object as blocking methods with a time
 * limit, through one lazily created shared instance. Each public operation creates a
 * CancellationTokenSource, starts a private async worker that makes the _access call on the thread
 * pool, and passes the task to CheckClpTimeout, which waits up to Timeout milliseconds. Each
 * worker's lambda swallows its own exceptions. Unless the call outlived the timeout, the lambda
 * stores the reply in the matching _data property, so callers read results from _data after the
 * call returns. Failures reach the caller only through CheckClpTimeout: a TimeoutException when
 * time runs out, otherwise the exception held in GetSasAccessException or on the task.
 */
using TELRIVIA.MLV5.Common.Transfer.SasClp;
using System;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using System.Threading;
using System.Threading.Tasks;
using TELRIVIA.MLV5.Common.Transfer;
using System.Net;
using System.Collections.Generic;
using TELRIVIA.MLV5.Common.App.Data;

namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// The constructor is private, so every caller goes through GetInstance and shares one set of
    /// inherited _access and _data objects, together with one Timeout value.
    /// </summary>
    public class SasClpController : SasClpManager
    {
        /// <summary>
        /// Created lazily on first use. The check and the assignment run under _instanceLock, so
        /// threads that read the property at the same time get the same instance.
        /// </summary>
        private static SasClpController _instance = null;
        /// <summary>
        /// A separate lock object is needed because _instance itself is null until the first read
        /// and so cannot be locked on.
        /// </summary>
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// Milliseconds passed to Task.Wait(int); the default of 10000 is 10 seconds. It is shared
        /// by every operation on the single instance, so a value set by one caller applies to all
        /// of them.
        /// </summary>
        private int _nTimeout = 10000;

        private SasClpController() : base()
        {
        }

        /// <summary>
        /// インスタンス取得用プロパティ
        /// </summary>
        public static SasClpController GetInstance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new SasClpController();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// No check is made on the value: -1 makes CheckClpTimeout wait without limit, any other
        /// negative value makes Task.Wait throw ArgumentOutOfRangeException, and 0 succeeds only
        /// when the worker has already finished.
        /// </summary>
        public int Timeout
        {
            get => _nTimeout;
            set => _nTimeout = value;
        }

        public void GetPrintersOnlyPrinterList(string threadId, bool bUpdate = false, bool bClearSession = false)
        {
            // Cleared at the start of every printer-list refresh, before the cache is read.
            _cacheAccessFinish = false;
            // With a cached printer list file present and bUpdate false, the cache is loaded
            // first. The server request below still runs in both cases and blocks until it
            // finishes or times out.
            if (SASPrinterListInfo.IsFileExists() && bUpdate == false)
            {
                GetPrintersFromCache();
            }
            // A new source for each call, so cancelling one timed-out request never affects
            // another request.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            Task task = SasGetPrintersAsync(threadId, bClearSession, cancellationToken);
            // Blocks the calling thread. When it returns without an exception, the worker has
            // finished, and the printers and the device-id/account list in _data come from this
            // reply, unless an error was recorded.
            CheckClpTimeout(task, cancellationTokenSource);
        }
        /// <summary>
        /// プリンタジョブリスト取得
        /// </summary>
        /// <param name="deviceId"></param>
        public void GetPrinterJobs(string threadId, int deviceId, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // When the call succeeds, the job reply is stored in _data under deviceId; a null
            // reply leaves the earlier entry in place.
            Task task = SasGetPrinterJobsAsync(threadId, deviceId, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void PrintRequest(string threadId, int saveFile, int deviceId, string documentName, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // After a normal return, _data.PrintRequestResponse holds the reply. After a timeout,
            // the worker sets that property to null once the late reply arrives.
            Task task = SasPrintRequestAsync(threadId, saveFile, deviceId, documentName, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void UploadCompleteRequest(string threadId, int printReqId, List<UploadCompleteResponseFileInfo> fileInfos, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // Follows the same pattern as PrintRequest; the result goes to
            // _data.UploadCompleteResponse.
            Task task = SasUploadCompleteRequestAsync(threadId, printReqId, fileInfos, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void PrintRequestComplete(string threadId, int printReqId, int fileCount, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // The result goes to _data.PrintRequestCompleteResponse, which is cleared to null if
            // the reply comes after the timeout.
            Task task = SasPrintRequestCompleteAsync(threadId, printReqId, fileCount, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void PrintResume(string threadId, int deviceId, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // The result goes to _data.PrintResumeResponse.
            Task task = SasPrintResumeAsync(threadId, deviceId, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void PrintPause(string threadId, int deviceId, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // The result goes to _data.PrintPauseResponse.
            Task task = SasPrintPauseAsync(threadId, deviceId, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void PrintCancel(string threadId, int printReqId, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // The result goes to _data.PrintCancelResponse, keyed by request rather than by
            // device.
            Task task = SasPrintCancelAsync(threadId, printReqId, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public void UploadFile(string threadId, string directoryUrl, string filePath, bool bClearSession = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            // The result goes to _data.UploadFileResponse as an open HttpWebResponse.
            Task task = SasUploadFileAsync(threadId, directoryUrl, filePath, bClearSession, cancellationToken);
            CheckClpTimeout(task, cancellationTokenSource);
        }

        public AuthenticateResponse Autenticate(string threadId, bool bForceSASAuthentication = false)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            Task<AuthenticateResponse> task = AuthenticateAsync(threadId, bForceSASAuthentication, cancellationToken);
            // This is the only operation that returns its result directly instead of through
            // _data.
            CheckClpTimeout(task, cancellationTokenSource);
            // CheckClpTimeout has already seen the task finish, so Result does not block. It is
            // null when the call inside the worker threw, because the worker swallows that
            // exception.
            return task.Result;
        }

        /// <summary>
        /// ソフトウェア情報を設定
        /// </summary>
        /// <param name="sThreadId"></param>
        /// <param name="sSoftwareName">転送元ソフトウェア名</param>
        /// <param name="sSoftwareVersion">転送元ソフトウェアバージョン</param>
        public void SetSoftwareInfo(string sThreadId, string sSoftwareName, string sSoftwareVersion)
        {
            // Passes straight to _access; this class keeps no copy of the software information.
            _access.SetSoftwareInfo(sThreadId, sSoftwareName, sSoftwareVersion);
        }

        /// <summary>
        /// ソフトウェア情報を削除
        /// </summary>
        /// <param name="sThreadId"></param>
        public void RemoveSoftwareInfo(string sThreadId)
        {
            _access.RemoveSoftwareInfo(sThreadId);
        }

        public void SetTransferSettings(SASConnectionSettings oSASConnectionSettings, ProxyInfoSettings oProxyInfoSettings)
        {
            // Passes straight to _access; the settings affect every later call made through the
            // shared instance.
            _access.SetTransferSettings(oSASConnectionSettings, oProxyInfoSettings);
        }

        private async Task SasGetPrintersAsync(string threadId, bool bClearSession, CancellationToken cancellationToken)
        {
            // The token given to Task.Run only stops a lambda that has not started yet. Once the
            // lambda is running, the blocking _access call cannot be interrupted, so the token is
            // checked again after the call returns.
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintersResponse response = _access.GetPrinterList(threadId, bClearSession);
                    // A reply that arrives after the timeout is dropped and _data keeps its
                    // earlier printer data. The request workers below behave differently: they set
                    // their slot to null.
                    if (cancellationToken.IsCancellationRequested == false)
                    {
                        if (_access.ErrorException == null)
                        {
                            // This must be stored first, because the next line reads the groups
                            // back from _data.PrintersResponse rather than from the local reply.
                            _data.SetPrintersResponse(response);

                            List<SasClpDataDeviceIdAndAccount> lstSasClpDataDeviceIdAndAccount = GetSasClpDataDeviceIdAndAccountList(_data.PrintersResponse.groups);
                            // Passing by ref lets RemoveDuplicatedData replace the list object;
                            // whatever object the variable holds afterwards is the one stored.
                            RemoveDuplicatedData(ref lstSasClpDataDeviceIdAndAccount);
                            _data.SetSasClpDataDeviceIdAndAccountList(lstSasClpDataDeviceIdAndAccount);
                        }
                    }
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasGetPrinterJobsAsync(string threadId, int deviceId, bool bClearSession, CancellationToken cancellationToken)
        {
            this.UpdateDictSasJobAccessFinish(deviceId, false);
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintersDeviceIdResponse response = _access.GetPrinterJobList(threadId, deviceId, bClearSession);
                    if (cancellationToken.IsCancellationRequested == false)
                    {
                        if (_access.ErrorException == null)
                        {
                            // A null reply is not stored, so any earlier job data for this device
                            // stays in place.
                            if (response != null)
                            {
                                _data.SetPrintersDeviceIdResponse(deviceId, response);
                            }
                        }
                    }
                    // This runs even when the reply was dropped because of cancellation or an
                    // _access error, so true here means the attempt ended, not that new data
                    // exists.
                    this.UpdateDictSasJobAccessFinish(deviceId, true);
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasPrintRequestAsync(string threadId, int saveFile, int deviceId, string documentName, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintRequestResponse response = _access.PrintRequest(threadId, saveFile, deviceId, documentName, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // The slot is set to null rather than left alone, so neither the late
                        // reply nor an earlier request's reply stays there after a timeout.
                        _data.PrintRequestResponse = null;
                        return;
                    }
                    // This overwrites any earlier reply, including with null if _access returned
                    // null.
                    _data.PrintRequestResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasUploadCompleteRequestAsync(string threadId, int printReqId, List<UploadCompleteResponseFileInfo> fileInfos, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    UploadCompleteResponse response = _access.UploadCompleteRequest(threadId, printReqId, fileInfos, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _data.UploadCompleteResponse = null;
                        return;
                    }
                    _data.UploadCompleteResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasPrintRequestCompleteAsync(string threadId, int printReqId, int fileCount, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintRequestCompleteResponse response = _access.PrintRequestComplete(threadId, printReqId, fileCount, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _data.PrintRequestCompleteResponse = null;
                        return;
                    }
                    _data.PrintRequestCompleteResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasPrintPauseAsync(string threadId, int deviceId, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintPauseResponse response = _access.PrintPause(threadId, deviceId, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _data.PrintPauseResponse = null;
                        return;
                    }
                    _data.PrintPauseResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }
        private async Task SasPrintResumeAsync(string threadId, int deviceId, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintResumeResponse response = _access.PrintResume(threadId, deviceId, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _data.PrintResumeResponse = null;
                        return;
                    }
                    _data.PrintResumeResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasPrintCancelAsync(string threadId, int printReqId, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    PrintCancelResponse response = _access.PrintCancel(threadId, printReqId, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _data.PrintCancelResponse = null;
                        return;
                    }
                    _data.PrintCancelResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task SasUploadFileAsync(string threadId, string directoryUrl, string filePath, bool bClearSession, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    HttpWebResponse response = _access.UploadFile(threadId, directoryUrl, filePath, bClearSession);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // The late response is not handed to _data, so it is closed here;
                        // otherwise nothing would release it.
                        response?.Close();
                        _data.UploadFileResponse = null;
                        return;
                    }
                    // The response is stored still open; whoever reads _data.UploadFileResponse is
                    // responsible for closing it.
                    _data.UploadFileResponse = response;
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task<AuthenticateResponse> AuthenticateAsync(string threadId, bool bForceSASAuthentication, CancellationToken cancellationToken)
        {
            // The lambda sets this captured local, and the method returns it after the await.
            AuthenticateResponse response = null;

            await Task.Run(() =>
            {
                //キャンセルしても現在の通信は完了する。
                try
                {
                    response = _access.Authenticate(threadId, false);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // After a timeout, the late result is replaced with null.
                        response = null;
                        return;
                    }
                }
                catch
                {
                }
            }, cancellationToken).ConfigureAwait(false);

            // Because of ConfigureAwait(false), this line runs on a pool thread. Resuming on the
            // caller's context would need the very thread that CheckClpTimeout blocks in Wait, so
            // the task could only end by timing out.
            return response;
        }

        /// <summary>
        /// SAS通信実行時のタイムアウトチェックを行う
        /// </summary>
        /// <param name="oTask"></param>
        /// <exception cref="TimeoutException"></exception>
        /// <exception cref="SasException"></exception>
        /// <exception cref="WebException"></exception>
        /// <exception cref="AggregateException"></exception>
        private void CheckClpTimeout(Task oTask, CancellationTokenSource cancellationTokenSource)
        {
            //指定時間以内にタスクが終わるか
            if (!oTask.Wait(_nTimeout))
            {
                // Cancel only sets the token. The worker keeps going until its _access call
                // returns, and then it discards or nulls the reply.
                cancellationTokenSource?.Cancel();
                //タイムアウト例外           
                throw new TimeoutException("SAS CONNECT TIMEOUT");
            }
            // This is checked only after the worker has finished, so any error the _access call
            // left is visible here. It takes precedence over the task's own exception.
            if (GetSasAccessException != null)
            {
                // Each branch rethrows the same stored exception object. SasException and
                // WebException are matched by type so that they reach the caller as those types.
                if (GetSasAccessException is SasException sasException)
                {
                    throw sasException;
                }
                else if (GetSasAccessException is WebException webException)
                {
                    throw webException;
                }
                else
                {
                    throw GetSasAccessException;
                }
            }
            if (oTask.Exception != null)
            {
                throw oTask.Exception;
            }
        }
    }
}
