/*
 * Wraps each CLP operation of the SAS service in a method that checks its inputs, builds a typed
 * request and sends it through a new ClpApi tagged with the caller's thread ID. Every
 * session-based method first requires a non-blank session ID and an authentication response
 * already stored in the inherited per-thread dictionary under that thread ID. It then copies the
 * connection settings, device info, access token, session ID and the software header pair from
 * GetSoftwareInfo onto the request. The response's NextSessionId is returned through an out
 * parameter and is not kept here, so the caller must carry it into its next call. Passcode and
 * UploadFile skip the session and token checks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Transfer.Data;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;

namespace TELRIVIA.MLV5.Common.Transfer
{
    /// <summary>
    /// SAS連携CLP通信API実行.
    /// </summary>
    public class SasClpTransfer : SasTransfer
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="value">SAS連携設定.</param>
        /// <param name="proxy">プロキシ設定.</param>
        /// <param name="deviceInfo">デバイス情報.</param>
        public SasClpTransfer(SASConnectionSettings value, ProxyInfoSettings proxy, DeviceInfo deviceInfo) : base(value, proxy, deviceInfo)
        {
        }

        #region SASパブリックインターフェース

        /// <summary>
        /// 認証情報を取得する.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        public AuthenticateResponse GetAuthenticateResponse(string threadId)
        {
            // Walks the inherited mDctAuthenticateResponse, keyed by thread ID, only after
            // ContainsKey has found the key, and takes the value whose key equals threadId. When
            // no entry exists the result stays null, which every session-based method below turns
            // into InvalidOperationException.
            AuthenticateResponse authenticateResponse = null;

            // 認証レスポンスが取得できている場合.
            if (mDctAuthenticateResponse.ContainsKey(threadId))
            {
                // スレッドIDをKeyに認証情報取得.
                foreach (KeyValuePair<string, AuthenticateResponse> keyValuePair in mDctAuthenticateResponse)
                {
                    // 呼び出し元のスレッドIDと一致する場合.
                    if (threadId.Equals(keyValuePair.Key))
                    {
                        // 認証情報を取得.
                        authenticateResponse = keyValuePair.Value;
                    }
                }
            }

            // Null means no authentication has been stored for this thread ID yet.
            return authenticateResponse;
        }

        /// <summary>
        /// プリンタ一覧情報取得.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="groupId">プリンタグループID.</param>
        /// <param name="includeChildGroup">子プリンタグループ配下のプリンタを含める配下>する1=>0.</param>
        /// <returns>プリンタ一覧情報.</returns>
        public PrintersResponse GetPrinterList(string threadId, string sessionId, out string nextSessionId, int groupId = 0, int includeChildGroup = 0)
        {
            // A null, empty or whitespace-only session ID is rejected before the authentication
            // lookup or any request is built; the same check opens every session-based method
            // below.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            // Authentication is looked up per thread ID, so a token stored under a different
            // thread ID does not satisfy this check.
            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            // Throwing here means no request is sent for a thread that has not authenticated.
            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            // Assigned only after both checks pass; when either check throws, the method exits
            // before the out value is needed.
            nextSessionId = string.Empty;
            PrintersResponse response = null;
            // Built and filled before the group ID is tested, but sent only when groupId is
            // non-zero.
            PrintersRequest requestPrinter = new PrintersRequest();

            // SetValues copies the connection settings and device info first; the fields set after
            // it add the per-call values on top.
            requestPrinter.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            // The token is read from the stored response on each call, so a newer response stored
            // for this thread is used by the next call.
            requestPrinter.AccessToken = authenticateResponse.AccessToken;
            requestPrinter.SessionId = sessionId;
            requestPrinter.group_id = groupId;
            // Example: groupId 5 with includeChildGroup 1 sends group_id 5 and include_child_group
            // 1. With the default groupId 0 neither value is sent, because the else branch sends a
            // plain Request instead.
            requestPrinter.include_child_group = includeChildGroup;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            requestPrinter.HeaderSoftware = headerInfo.HeaderSoftware;
            requestPrinter.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // A single client instance serves whichever branch runs; its only setup is the thread
            // ID.
            ClpApi api = new ClpApi();

            // The thread ID is set before either Printers call, so both requests go out under the
            // caller's thread ID.
            api.ThreadId = threadId;

            // プリンターグループIDが0「すべてのプリンタ情報」でない場合グループ内のプリンタ情報取得.
            if (groupId != 0)
            {
                // 選択されたプリンタグループIDに存在するプリンタ一覧情報取得.
                response = api.Printers(requestPrinter);
            }
            else // プリンターグループIDが0「すべてのプリンタ情報」の場合プリンタ情報取得.
            {
                // DEVICEIDが0でない場合の制約があり、DEVICEIDが0のばあいはPUBLISH SETTINGSと同じProtocolで実行する.
                // Request生成.
                Request requestRoot = new Request();

                // The plain Request carries only settings, device info, token, session ID and the
                // software headers. The server therefore gets no group filter, and
                // includeChildGroup has no effect in this branch.
                requestRoot.SetValues(this.SASTransferSettings, this.mDeviceInfo);
                requestRoot.AccessToken = authenticateResponse.AccessToken;
                requestRoot.SessionId = sessionId;
                (string HeaderSoftware, string HeaderSoftwareVersion) hInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
                // The software header pair is fetched a second time for this request rather than
                // reusing headerInfo from above.
                requestRoot.HeaderSoftware = hInfo.HeaderSoftware;
                requestRoot.HeaderSoftwareVersion = hInfo.HeaderSoftwareVersion;
                // 実行して結果を取得.
                response = api.Printers(requestRoot);
            }

            // The out value is whichever NextSessionId the chosen response carries; this class
            // does not store it for later calls.
            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// プリンタdetail情報取得.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="deviceId">デバイスID.</param>
        /// <returns>プリンタdetail情報.</returns>
        public PrintersDeviceIdResponse GetPrinterDetail(string threadId, string sessionId, out string nextSessionId, int deviceId)
        {
            // Same precondition chain as GetPrinterList: first a non-blank session ID, then a
            // stored authentication for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            // Set only once both checks have passed, as in every method here.
            nextSessionId = string.Empty;

            // Request生成.
            PrintersDeviceIdRequest request = new PrintersDeviceIdRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // deviceId is forwarded unchanged as clp_device_id; no range or zero check is made
            // here.
            request.clp_device_id = deviceId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // The client is created, tagged with the thread ID and used in one expression, so
            // nothing from it outlives this call.
            PrintersDeviceIdResponse response = new ClpApi() { ThreadId = threadId }.PrintersDeviceId(request);

            // The caller needs this value as the session ID of its next call.
            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// 認証情報をもとに印刷リクエストを行う.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="saveFile">保存フラグ.</param>
        /// <param name="deviceId">デバイスID.</param>
        /// <param name="documentName">ドキュメント名.</param>
        /// <returns>プリントのリクエストのレスポンス.</returns>
        public PrintRequestResponse PrintRequest(string threadId, string sessionId, out string nextSessionId, int saveFile, int deviceId, string documentName)
        {
            // Precondition: non-blank session ID and a stored authentication for threadId, checked
            // in that order.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            PrintRequestRequest request = new PrintRequestRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // saveFile, deviceId and documentName go onto the request exactly as given; none of
            // them is validated here.
            request.save_file = saveFile;
            request.clp_device_id = deviceId;
            request.document_name = documentName;
            // Virus scanning is always sent as 0; no parameter of this method can change it.
            request.scan_virus = 0;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;
            // The response comes from ClpApi.PrintRequest and is returned to the caller without
            // any inspection.
            PrintRequestResponse response = new ClpApi() { ThreadId = threadId }.PrintRequest(request);

            // As with the other calls, the next session ID is handed back, not kept.
            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// アップロード完了通知.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <param name="fileInfos">ファイル情報一覧.</param>
        /// <returns>アップロード完了通知レスポンス.</returns>
        public UploadCompleteResponse UploadCompleteRequest(string threadId, string sessionId, out string nextSessionId, int printReqId, List<UploadCompleteResponseFileInfo> fileInfos)
        {
            // Non-blank session ID and stored authentication for threadId are required, in that
            // order, before fileInfos is looked at.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            // Request生成.
            UploadCompleteRequest request = new UploadCompleteRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // printReqId identifies the print request this notice refers to; it is not checked
            // against anything held here.
            request.print_req_id = printReqId;
            // fileInfos is set on the request with no null or empty check.
            request.file_infos = fileInfos;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.UploadComplete, whose name differs from this method's.
            UploadCompleteResponse response = new ClpApi() { ThreadId = threadId }.UploadComplete(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// プリントリクエスト完了通知.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <param name="fileCount">ファイル数.</param>
        /// <returns>プリントリクエスト完了通知レスポンス.</returns>
        public PrintRequestCompleteResponse PrintRequestComplete(string threadId, string sessionId, out string nextSessionId, int printReqId, int fileCount)
        {
            // Same two checks as above: a non-blank session ID, then a stored authentication for
            // threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            PrintRequestCompleteRequest request = new PrintRequestCompleteRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            request.print_req_id = printReqId;
            // fileCount is forwarded unchecked and is not compared with any file list held here.
            request.file_count = fileCount;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.RequestComplete.
            PrintRequestCompleteResponse response = new ClpApi() { ThreadId = threadId }.RequestComplete(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// ダウンロード完了通知.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <param name="fileName">ファイル名.</param>
        /// <returns>ダウンロード完了通知レスポンス.</returns>
        public DownloadCompleteResponse DownloadComplete(string threadId, string sessionId, out string nextSessionId, int printReqId, string fileName)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            DownloadCompleteRequest request = new DownloadCompleteRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            request.print_req_id = printReqId;
            // fileName goes out as given, with no path, null or emptiness check.
            request.file_name = fileName;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            DownloadCompleteResponse response = new ClpApi() { ThreadId = threadId }.DownloadComplete(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// URL再取得.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <returns>URL再取得.</returns>
        public RefreshUrlResponse RefreshUrl(string threadId, string sessionId, out string nextSessionId, int printReqId)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            RefreshUrlRequest request = new RefreshUrlRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // Only the print request ID is added beyond the fields every call shares.
            request.print_req_id = printReqId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // The refreshed URL data, if any, is read by the caller from the returned response.
            RefreshUrlResponse response = new ClpApi() { ThreadId = threadId }.RefreshUrl(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// 印刷完了通知.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <returns>印刷完了通知レスポンス.</returns>
        public PrintFinishResponse PrintFinish(string threadId, string sessionId, out string nextSessionId, int printReqId)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            // Request生成.
            PrintFinishRequest request = new PrintFinishRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // Finish, cancel, URL refresh and the completion notices all target a print request
            // ID, while pause and resume target a device ID.
            request.print_req_id = printReqId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.PrintFinish with a client tagged with the thread ID.
            PrintFinishResponse response = new ClpApi() { ThreadId = threadId }.PrintFinish(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// 印刷停止要求.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="deviceId">デバイスID.</param>
        /// <returns>印刷停止要求レスポンス.</returns>
        public PrintPauseResponse PrintPause(string threadId, string sessionId, out string nextSessionId, int deviceId)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            // Request生成.
            PrintPauseRequest request = new PrintPauseRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // Pause is addressed by device, so deviceId goes into clp_device_id instead of a print
            // request ID.
            request.clp_device_id = deviceId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.PrintPause.
            PrintPauseResponse response = new ClpApi() { ThreadId = threadId }.PrintPause(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// 印刷再開要求.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="deviceId">デバイスID.</param>
        /// <returns>印刷再開要求レスポンス.</returns>
        public PrintResumeResponse PrintResume(string threadId, string sessionId, out string nextSessionId, int deviceId)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            PrintResumeRequest request = new PrintResumeRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // Resume is addressed by the same clp_device_id field as PrintPause.
            request.clp_device_id = deviceId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.PrintResume.
            PrintResumeResponse response = new ClpApi() { ThreadId = threadId }.PrintResume(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// 印刷キャンセル要求.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="sessionId">セッションID.</param>
        /// <param name="nextSessionId">NextセッションID.</param>
        /// <param name="printReqId">印刷リクエストID.</param>
        /// <returns>印刷キャンセル.</returns>
        public PrintCancelResponse PrintCancel(string threadId, string sessionId, out string nextSessionId, int printReqId)
        {
            // Requires a non-blank session ID and a stored authentication response for threadId.
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                // sessionIdが無ければ、ArgumentNullException.
                throw new ArgumentNullException("sessionId");
            }

            AuthenticateResponse authenticateResponse = this.GetAuthenticateResponse(threadId);

            if (authenticateResponse == null)
            {
                // 認証情報取得以前に、通信を行った場合, InvalidOperationException
                throw new InvalidOperationException();
            }

            nextSessionId = string.Empty;

            PrintCancelRequest request = new PrintCancelRequest();

            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.AccessToken = authenticateResponse.AccessToken;
            request.SessionId = sessionId;
            // Cancel is addressed by print request ID, not by device.
            request.print_req_id = printReqId;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // Sent through ClpApi.PrintCancel.
            PrintCancelResponse response = new ClpApi() { ThreadId = threadId }.PrintCancel(request);

            nextSessionId = response.NextSessionId;

            return response;
        }

        /// <summary>
        /// パスコードによる認証.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="companyId">企業ID.</param>
        /// <param name="loginId">ログインID.</param>
        /// <param name="password">ユーザー単位のパスワード.</param>
        /// <returns>パスコードレスポンス.</returns>
        public PasscodeResponse Passcode(string threadId, string companyId, string loginId, string password)
        {
            // Unlike the other calls, this needs neither a session ID nor a stored authentication
            // response, so it can run before any of them. The request carries company ID, login ID
            // and password instead of a token.
            PasscodeRequest request = new PasscodeRequest();

            // SetValues runs first so the credential fields below are added on top of the shared
            // settings.
            request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            request.company_id = companyId;
            request.login_id = loginId;
            request.password = password;
            (string HeaderSoftware, string HeaderSoftwareVersion) headerInfo = this.GetSoftwareInfo(threadId); // ★★★Ver 6.1.0 ヘッダー情報をここで得る★★★
            request.HeaderSoftware = headerInfo.HeaderSoftware;
            request.HeaderSoftwareVersion = headerInfo.HeaderSoftwareVersion;

            // The response is returned directly; nothing from it is placed in the per-thread
            // authentication dictionary here.
            return new ClpApi() { ThreadId = threadId }.Passcode(request);
        }

        /// <summary>
        /// ファイルアップロード.
        /// </summary>
        /// <param name="threadId">スレッドID.</param>
        /// <param name="directoryUrl">ディレクトリ.</param>
        /// <param name="filePath">ファイルパス.</param>
        /// <returns>ファイルアップロードレスポンス.</returns>
        public HttpWebResponse UploadFile(string threadId, string directoryUrl, string filePath)
        {
            // Hands the file at filePath and the target directoryUrl to HttpPutFile. No session
            // ID, access token or software header is set, and the HttpWebResponse from Execute is
            // returned unchanged.
            HttpPutFileRequest upload_request = new HttpPutFileRequest();
            upload_request.SetValues(this.SASTransferSettings, this.mDeviceInfo);
            upload_request.LocalFilePath = filePath;
            upload_request.UploadUrl = directoryUrl;

            HttpPutFile httpUploadFile = new HttpPutFile();
            // The request is attached and the thread ID set before Execute runs.
            httpUploadFile.SetRequest(upload_request);
            httpUploadFile.ThreadId = threadId;

            return httpUploadFile.Execute();
        }


        #endregion Sasパブリックインターフェース
    }
}
