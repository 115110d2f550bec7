/*
 * Sends print data to a cloud printer through the shared SasClpController singleton; callers go
 * through Open, then one Output per page, then Close. Open makes a temporary folder, finds the
 * printer's device ID, and asks the service to create a print request, which returns an upload
 * directory URL and signature stored in m_oULCompleteData. Each Output writes the page bytes to a
 * numbered file, uploads it, confirms it with an upload-complete request carrying an MD5 checksum,
 * and advances the page number. Close reports the page count, re-uploads whatever file the service
 * names on a 400 or 410, and deletes the folder. Failures are recorded in CloudAPIResult and,
 * inside the class, travel as the private SasConnectedException until Open, Output or Close turn
 * them into exceptions or result codes.
 */
using TELRIVIA.MLV5.Common.CloudPrinter;
using TELRIVIA.MLV5.Common.File;
using TELRIVIA.MLV5.Common.Transfer.Sas;
using TELRIVIA.MLV5.Common.Transfer.SasClp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// クラウドプリンタ通信クラス
    /// </summary>
    internal class CommunicationCloudPrinter : Communication
    {
        /// <summary>
        /// Holds the most recent outcome. Each SetCloudAPIResult call replaces it, and it stays
        /// null until the first call.
        /// </summary>
        private TELRIVIA.MLComponent.CloudAPIResult m_oCloudAPIResult = null;
        #region メンバー変数

        /// <summary>
        /// クラウドのドキュメント名
        /// </summary>
        private string m_sCloudPrintDocumentName = string.Empty;

        /// <summary>
        /// クラウドのアカウント名
        /// </summary>
        private string m_sCloudPrintAccountName = string.Empty;

        /// <summary>
        /// クラウドプリンタのデバイスID
        /// </summary>
        private int m_nCloudPrintDeviceID = -1;

        /// <summary>
        /// クラウドプリンタのグループ名
        /// </summary>
        private string m_sCloudPrintGroupName = string.Empty;

        private string m_sThreadId;
        /// <summary>
        /// Number of the next page to write. Open sets it to 1. It goes into each file name, and
        /// Close reports one less than it as the page count.
        /// </summary>
        private int m_nPageNumber;
        /// <summary>
        /// Upload target and print-request ID. It is set only when the print request answers 200,
        /// so null means no request was accepted.
        /// </summary>
        private ULCompleteData m_oULCompleteData;
        /// <summary>
        /// Created in Open and removed in Close's finally block. It holds one file per page.
        /// </summary>
        private string m_sTempSBPLFileDirectory;
        /// <summary>
        /// Written only by GetPrinterDeiceId, which resets it to false at the start of each call.
        /// It therefore reflects the most recent lookup.
        /// </summary>
        private bool m_bAccountFound;



        #endregion

        /// <summary>
        /// Only stores settings. No service call happens until Open.
        /// </summary>
        public CommunicationCloudPrinter(string sDocumentName, string sAccountName, string sGroupName, int nDeviceId, string sThreadId) : base()
        {
            m_sCloudPrintDocumentName = sDocumentName;
            m_sCloudPrintAccountName = sAccountName;
            m_sCloudPrintGroupName = sGroupName;
            m_nCloudPrintDeviceID = nDeviceId;
            m_sThreadId = sThreadId;

            m_oCloudAPIResult = null;

        }

        public TELRIVIA.MLComponent.CloudAPIResult CloudAPIResult
        {
            get
            {
                return m_oCloudAPIResult;
            }
        }

        public bool CloudPrinterFound
        {
            get
            {
                return m_bAccountFound;
            }
        }

        /// <summary>
        /// Returns true on 200 or 202, after a successful retry of a 400 or 410, and after a
        /// timeout; false when nothing was opened, no account matched, the service refused or
        /// another exception occurred. The temp page folder is deleted in finally.
        /// </summary>
        public override bool Close()
        {
            bool bCloudReturn = false;
            SasClpController sasMan = SasClpController.GetInstance;

            try
            {
                // A null upload target means Open did not get a 200 print request. Nothing is
                // completed, but the finally block still deletes the folder.
                if (m_oULCompleteData == null)
                {
                    return false;
                }

                // Page count example: after three successful Outputs, m_nPageNumber is 4, so 3 is
                // sent. The controller's response is read from its shared Data afterwards.
                sasMan.PrintRequestComplete(m_sThreadId, m_oULCompleteData.PrintReqId, m_nPageNumber - 1, false);

                // This account flag comes from the lookup that the last Open or Output made. It is
                // checked only after the completion call has already been sent.
                if (!m_bAccountFound)
                {
                    return false;
                }

                int code = sasMan.Data.PrintRequestCompleteResponse.Status;
                switch (code)
                {
                    case 200:
                        bCloudReturn = true;
                        break;
                    case 202:
                        bCloudReturn = true;
                        break;
                    case 400:
                    case 410:
                        // On 400 or 410 the named file is re-uploaded and completion is polled
                        // again; the retry returns only once the completion answered 200.
                        RetryPrintRequestCompleteError(sasMan.Data.PrintRequestCompleteResponse.error_file_name, code);
                        // The retry returns normally only after a completion answer of 200. Any
                        // other outcome throws and is caught below.
                        bCloudReturn = true;
                        break;
                    default:
                        SetCloudAPIResult(sasMan.Data.PrintRequestCompleteResponse.Status.ToString());
                        break;
                }
                // Every branch that reaches here records the current completion status. After a
                // successful 400/410 retry, that status is the final 200, not the original error.
                string sStatusCode = sasMan.Data.PrintRequestCompleteResponse?.Status.ToString() ?? string.Empty;
                SetCloudAPIResult(sStatusCode);
                return bCloudReturn;
            }
            catch (TimeoutException)
            {
                // A timeout counts as success, and CloudAPIResult keeps whatever it held before.
                bCloudReturn = true;
            }
            catch (SasException)
            {
                // With no arguments, SetCloudAPIResult takes its code and message from the
                // controller's stored access exception.
                SetCloudAPIResult();
                bCloudReturn = false;
            }
            catch (SasConnectedException)
            {
                SetCloudAPIResult();
                bCloudReturn = false;
            }
            catch (Exception)
            {
                SetCloudAPIResult();
                bCloudReturn = false;
            }
            finally
            {
                // Errors while deleting the folder are swallowed, so cleanup cannot change the
                // return value.
                try
                {
                    if (!string.IsNullOrEmpty(m_sTempSBPLFileDirectory))
                    {
                        Library.DeleteFolder(m_sTempSBPLFileDirectory);
                    }
                }
                catch { }
            }

            return bCloudReturn;
        }

        public override int GetInputCount()
        {
            return 0;
        }

        public override byte[] GetInputData(int length)
        {
            // No input channel exists: GetInputCount reports 0, and GetInputData returns a
            // zero-filled array of the requested length.
            return new byte[length];
        }

        public override int GetStatus(out byte[] status)
        {
            // Status queries are not supported; the caller gets an empty array and -99.
            status = new byte[0];
            return Communication_unsupported;
        }

        public override void Open()
        {
            // Resets per-document state, so a second Open starts again at page 1 with no earlier
            // upload target.
            m_nPageNumber = 1;
            m_oULCompleteData = null;

            // A missing folder is created. If creation fails, an IOException carrying the
            // library's message is thrown before any service call.
            string sWork = Library.GetNewTempFolder();
            if (!Directory.Exists(sWork))
            {
                if (!Library.CreateFolder(sWork, out string sErrorMessage))
                {
                    throw new IOException(sErrorMessage);
                }
            }
            // The folder is stored before the request is sent, so Close can delete it even when
            // the request fails.
            m_sTempSBPLFileDirectory = sWork;
            try
            {
                SendPrintRequestToCloudPrinter();
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (SasException)
            {
                SetCloudAPIResult();
                throw;
            }
            catch (SasConnectedException)
            {
                // SasConnectedException is a private nested type that callers outside this class
                // cannot catch by name. It is therefore reported to them as a SasException.
                throw new SasException();
            }
            catch (Exception ex)
            {
                SetCloudAPIResult();
                // Web errors pass through unchanged, and every other exception is wrapped in a
                // CommunicationException with the same message.
                if (ex is System.Net.WebException)
                {
                    throw;
                }
                throw new CommunicationException(ex.Message);
            }
            #region アカウント無し

            // SendPrintRequestToCloudPrinter returns without an exception when no account matches.
            // This check turns that case into a failure of Open.
            if (!m_bAccountFound)
            {
                throw new CommunicationException();
            }
            #endregion
            // A print request that answered something other than 200 leaves the upload target
            // null. That case also fails Open.
            if (m_oULCompleteData == null)
            {
                throw new CommunicationException();
            }
        }

        public override int Output(byte[] byteArray, int ackCount)
        {
            int nWork = Communication_Success;
            try
            {
                // Example: page 3 of a document named "label" is written as "000003_label".
                // Retries later rebuild paths from such file names, as the service returns them.
                string sFileName = string.Format("{0:D6}_{1}", m_nPageNumber, m_sCloudPrintDocumentName);
                string cloudPrintSBPLFilePath = System.IO.Path.Combine(m_sTempSBPLFileDirectory, sFileName);

                // For null or empty data no file is written. If no file with that name exists,
                // FileUpload returns false, the upload throws, and Output returns
                // ErrorSASConnected.
                if (!(byteArray == null || byteArray.Length == 0))
                {
                    using (FileStream fStream = new FileStream(cloudPrintSBPLFilePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fStream.Write(byteArray, 0, byteArray.Length);
                        fStream.Close();
                    }
                }
                UploadToCloudPrinter(cloudPrintSBPLFilePath);
                // The upload returns without an exception when no account matches, so the flag is
                // checked here to return ErrorClpNotFound.
                if (!m_bAccountFound)
                {
                    return Communication_ErrorClpNotFound;
                }
            }
            catch (TimeoutException)
            {
                // Exceptions are turned into result codes. A timeout gives -26; internal or
                // service SAS failures give -25; web errors give -28; anything else gives -17.
                return Communication_ErrorSASTimeout;
            }
            catch (SasException)
            {
                SetCloudAPIResult();
                return Communication_ErrorSASConnected;
            }
            catch (SasConnectedException)
            {
                return Communication_ErrorSASConnected;
            }
            catch (Exception ex)
            {
                SetCloudAPIResult();
                if (ex is System.Net.WebException)
                {
                    return Communication_ErrorSASException;
                }

                return Communication_ErrorOther;
            }

            // ページ番号更新
            UpdatePageNumber();

            return nWork;
        }

        public override int StatusCheckOutput(byte[] byteArray, out byte[] status, int ackCount)
        {
            // Unsupported: the caller gets a single zero status byte and -99.
            status = new byte[1];

            return Communication_unsupported;
        }

        /// <summary>
        /// ■印刷リクエスト
        /// 対象プリンタのデバイスIDで印刷要求を送り、アップロード先の情報を保持
        /// </summary>
        private void SendPrintRequestToCloudPrinter()
        {
            // Looks up the device ID and sets m_bAccountFound. If no account matches, an empty
            // result is recorded and no request is sent.
            int nDeviceId = GetPrinterDeiceId();
            if (!m_bAccountFound)
            {
                SetCloudAPIResult(string.Empty, string.Empty);
                return;
            }
            SasClpController sasMan = SasClpController.GetInstance;
            sasMan.PrintRequest(m_sThreadId, 1, nDeviceId, m_sCloudPrintDocumentName, false);
            // The controller reports failures through GetSasAccessException rather than by
            // throwing. Every service call in this class is followed by this check.
            if (sasMan.GetSasAccessException != null)
            {

                if (sasMan.GetSasAccessException is SasException sasException)
                {
                    SetCloudAPIResult(sasException.ErrorResponse.Status.ToString(), sasException.DetailMessage);
                }
                throw sasMan.GetSasAccessException;
            }
            // A non-200 status is recorded, and the method returns with m_oULCompleteData still
            // null. Open treats that as failure.
            if (sasMan.Data.PrintRequestResponse.Status != 200)
            {
                SetCloudAPIResult(sasMan.Data.PrintRequestResponse.Status.ToString());
                return;
            }

            SetCloudAPIResult(sasMan.Data.PrintRequestResponse.Status.ToString());

            // Keeps the request ID, directory URL, shared access signature and saved type. Every
            // later upload and completion call uses them.
            m_oULCompleteData = new ULCompleteData(sasMan.Data.PrintRequestResponse.print_req_id, sasMan.Data.PrintRequestResponse.directory_url, sasMan.Data.PrintRequestResponse.shared_access_signature, sasMan.Data.PrintRequestResponse.saved_type);
        }

        /// <summary>
        /// アップロードファイルの情報(ファイル名・チェックサム)を作成し、完了リクエストに引き渡す
        /// </summary>
        /// <param name="sUploadFileFullPath"></param>
        /// <returns></returns>
        private List<UploadCompleteResponseFileInfo> GetUploadCompleteFileInfo(string sUploadFileFullPath)
        {
            SasClpController sasMan = SasClpController.GetInstance;
            // The list always holds exactly one entry: the local file's name and its MD5 checksum.
            List<UploadCompleteResponseFileInfo> UloadCompleteResponseList = new List<UploadCompleteResponseFileInfo>();

            UploadCompleteResponseFileInfo uploadCompleteResponse = new UploadCompleteResponseFileInfo();

            uploadCompleteResponse.file_name = Path.GetFileName(sUploadFileFullPath);
            uploadCompleteResponse.md5_checksum = CheckSum.MD5(sUploadFileFullPath);
            UloadCompleteResponseList.Add(uploadCompleteResponse);
            return UloadCompleteResponseList;
        }

        /// <summary>
        /// ■アップロード完了要求リトライ
        ///エラー発生時の印刷範囲のアップロードリトライ処理
        /// </summary>
        /// <param name="sErrorFileName"></param>
        private void RetryUploadCompleteRequestError(string sErrorFileName, int nErrorStatus)
        {

            SasClpController sasMan = SasClpController.GetInstance;

            bool bStatusOk = false;
            // Seeded with the status that started the retry. A repeat of a status already in the
            // list cancels the print request, which limits this loop to at most two re-uploads.
            List<int> errorWorkList = new List<int>() { nErrorStatus };

            if (string.IsNullOrEmpty(sErrorFileName))
            {
                throw new SasConnectedException();
            }

            string cloudPrintSBPLFilePath = System.IO.Path.Combine(m_sTempSBPLFileDirectory, sErrorFileName);

            // Re-uploads the file and confirms it until the upload-complete call answers 200. Any
            // status other than 200, 400 or 410 records the status and throws.
            while (!bStatusOk)
            {
                if (!FileUpload(cloudPrintSBPLFilePath))
                {
                    throw new SasConnectedException();
                }

                List<UploadCompleteResponseFileInfo> UloadCompleteResponseList = GetUploadCompleteFileInfo(cloudPrintSBPLFilePath);
                sasMan.UploadCompleteRequest(m_sThreadId, m_oULCompleteData.PrintReqId, UloadCompleteResponseList, false);
                if (sasMan.GetSasAccessException != null)
                {
                    SetCloudAPIResult(sasMan.Data.UploadCompleteResponse?.Status.ToString());

                    throw new SasConnectedException();
                }

                int code = sasMan.Data.UploadCompleteResponse.Status;
                switch (code)
                {
                    case 200:
                        bStatusOk = true;
                        break;
                    case 400:
                    case 410:
                        // Trace: the retry starts on 400 and the first retry answers 410, so 410
                        // is added and the loop runs again. A second 400 or 410 is then already
                        // listed, so the request is cancelled and the method throws.
                        if (errorWorkList.Contains(code))
                        {
                            List<int> LstReqID = new List<int>() { m_oULCompleteData.PrintReqId };
                            CancelRequestCloudPrint(LstReqID);
                            SetCloudAPIResult(sasMan.Data.PrintCancelResponse?.Status.ToString());

                            throw new SasConnectedException();
                        }
                        else
                        {
                            errorWorkList.Add(code);
                        }
                        break;

                    default:
                        SetCloudAPIResult(sasMan.Data.UploadCompleteResponse.Status.ToString());

                        throw new SasConnectedException();
                }
            }
        }

        /// <summary>
        ///■印刷完了要求リトライ
        ///エラー発生時の印刷範囲のアップロードリトライ処理
        /// </summary>
        /// <param name = "sErrorFileName" ></ param >

        private void RetryPrintRequestCompleteError(string sErrorFileName, int nErrorStatus)
        {

            SasClpController sasMan = SasClpController.GetInstance;

            bool bStatusOk = false;
            //Stringでエラー発生ファイルのと原因の値を比較する。はじめエラーファイルは、nullなので、代入
            if (string.IsNullOrEmpty(sErrorFileName))
            {
                throw new SasConnectedException();
            }

            // Retry keys join the status and file name with no separator. For example, 400 and
            // "000002_label" give "400000002_label", so a repeated key means the same file failed
            // with the same status again.
            List<string> errorWorkList = new List<string>() { string.Format("{0}{1}", nErrorStatus, sErrorFileName) };

            string cloudPrintSBPLFilePath = System.IO.Path.Combine(m_sTempSBPLFileDirectory, sErrorFileName);

            // Tracks the file that is currently being retried. When the service names a different
            // file, the outer loop re-uploads that file instead.
            string sErrorFileNameWk = sErrorFileName;

            while (!bStatusOk)
            {
                if (!FileUpload(cloudPrintSBPLFilePath))
                {
                    throw new SasConnectedException();
                }

                List<UploadCompleteResponseFileInfo> lstUploadCompleteResponseList = GetUploadCompleteFileInfo(cloudPrintSBPLFilePath);
                sasMan.UploadCompleteRequest(m_sThreadId, m_oULCompleteData.PrintReqId, lstUploadCompleteResponseList, false);
                if (sasMan.GetSasAccessException != null)
                {
                    SetCloudAPIResult(sasMan.Data.UploadCompleteResponse?.Status.ToString());
                    throw new SasConnectedException();
                }

                // Only 200, 400 and 410 let the retry go on. Any other upload-complete status is
                // recorded and aborts.
                if (sasMan.Data.UploadCompleteResponse.Status != 200 && sasMan.Data.UploadCompleteResponse.Status != 400 && sasMan.Data.UploadCompleteResponse.Status != 410)
                {
                    SetCloudAPIResult(sasMan.Data.UploadCompleteResponse?.Status.ToString());
                    throw new SasConnectedException();
                }

                int code = sasMan.Data.UploadCompleteResponse.Status;
                switch (code)
                {
                    case 200:
                        break;
                    case 400:
                    case 410:
                        // An upload-complete error on the re-uploaded file is handled by the
                        // nested upload retry. That retry either ends on 200 or throws.
                        RetryUploadCompleteRequestError(sasMan.Data.UploadCompleteResponse.error_file_name, sasMan.Data.UploadCompleteResponse.Status);
                        break;
                    default:
                        SetCloudAPIResult(sasMan.Data.UploadCompleteResponse.Status.ToString());
                        throw new SasConnectedException();
                }


                bool bPrintRequestRun = false;

                // Polls print-request-complete. A 200 ends both loops. A 202 waits one second and
                // polls again, for as long as 202 keeps being returned. A 400 or 410 leaves this
                // inner loop so the outer loop can re-upload.
                do
                {
                    sasMan.PrintRequestComplete(m_sThreadId, m_oULCompleteData.PrintReqId, m_nPageNumber - 1, false);

                    switch (sasMan.Data.PrintRequestCompleteResponse.Status)
                    {
                        case 200:
                            bPrintRequestRun = true;
                            bStatusOk = true;
                            break;
                        case 202:
                            System.Threading.Thread.Sleep(1000);
                            break;
                        case 400:
                        case 410:
                            string strWorkCode = string.Format("{0}{1}", sasMan.Data.PrintRequestCompleteResponse.Status, sasMan.Data.PrintRequestCompleteResponse.error_file_name);
                            //ファイルが変わったなら、リトライ
                            if (!sErrorFileNameWk.Equals(sasMan.Data.PrintRequestCompleteResponse.error_file_name))
                            {
                                sErrorFileNameWk = sasMan.Data.PrintRequestCompleteResponse.error_file_name;
                                if (string.IsNullOrEmpty(sErrorFileNameWk))
                                {
                                    throw new SasConnectedException();
                                }
                                strWorkCode = string.Format("{0}{1}", sasMan.Data.PrintRequestCompleteResponse.Status, sErrorFileNameWk);
                                //StringでファイルとErrorコードを比較し、重複ないならErroWorkListに挿入
                                errorWorkList.Add(strWorkCode);

                                cloudPrintSBPLFilePath = System.IO.Path.Combine(m_sTempSBPLFileDirectory, sErrorFileNameWk);
                                bPrintRequestRun = true;

                            }
                            else
                            {//前回と同じ結果値を取得した場合
                             //ファイルは変わっていないと。ファイル名にページ番号入れているので4桁で
                             //判断するではなく、Contains文で結果文面を判断しているので、一つでも一致するなら
                                if (errorWorkList.Contains(strWorkCode))
                                {
                                    List<int> LstReqID = new List<int>() { m_oULCompleteData.PrintReqId };
                                    CancelRequestCloudPrint(LstReqID);

                                    SetCloudAPIResult(sasMan.Data.PrintCancelResponse?.Status.ToString());
                                    throw new SasConnectedException();
                                }

                                strWorkCode = string.Format("{0}{1}", sasMan.Data.PrintRequestCompleteResponse.Status, sErrorFileNameWk);
                                errorWorkList.Add(strWorkCode);
                                bPrintRequestRun = true;
                            }
                            break;
                        default:
                            SetCloudAPIResult(sasMan.Data.PrintRequestCompleteResponse.Status.ToString());
                            throw new SasConnectedException();
                    }
                } while (!bPrintRequestRun);
            }
        }

        /// <summary>
        ///印刷を途中でキャンセルする場合必要。
        /// </summary>
        /// <param name="LstReqID"></param>
        private void CancelRequestCloudPrint(List<int> LstReqID)
        {
            // A null or empty list does nothing and records no result.
            if (LstReqID == null || LstReqID.Count < 1)
            {
                return;
            }
            int nDeviceID = GetPrinterDeiceId();
            if (!m_bAccountFound)
            {
                SetCloudAPIResult(string.Empty, string.Empty);
                return;
            }
            SasClpController sasMan = SasClpController.GetInstance;
            // If the controller has no cached jobs per device, it fetches them and spins until
            // SasJobAccessFinish reports that the device's fetch has finished.
            if (sasMan.Data.PrintersDeviceIdResponseDict == null || sasMan.Data.PrintersDeviceIdResponseDict.Count <= 0)
            {
                sasMan.GetPrinterJobs(string.Empty, nDeviceID, false);

                do
                {
                } while (!sasMan.SasJobAccessFinish(nDeviceID));
            }

            // The target device must have a jobs entry before any cancel is sent.
            if (sasMan.Data.PrintersDeviceIdResponse(nDeviceID) == null)
            {
                throw new NullReferenceException();
            }
            //SasKei上でプリント情報を削除する
            foreach (var ReqID in LstReqID)
            {
                sasMan.PrintCancel(string.Empty, ReqID, true);

                if (sasMan.GetSasAccessException != null)
                {
                    SetCloudAPIResult(sasMan.Data.PrintCancelResponse?.Status.ToString());

                    throw new SasConnectedException();
                }

                // Each request ID is cancelled in turn. The first access error or non-200 answer
                // records the status and throws, and any later IDs are skipped.
                if (sasMan.Data.PrintCancelResponse.Status != 200)
                {

                    SetCloudAPIResult(sasMan.Data.PrintCancelResponse?.Status.ToString());

                    throw new SasConnectedException();
                }
            }
        }

        /// <summary>
        /// ■アップロード
        /// バイト列(印刷範囲)をSasKeiにアップロード
        /// </summary>
        /// <ARG>
        /// 印刷範囲を取得
        /// SasKeiのディレクトリURLと共有アクセス署名からアップロード先のURIを作成
        /// </ARG>
        private void UploadToCloudPrinter(string sUploadFileFullPath)
        {
            // The lookup runs again for every page, so m_bAccountFound can change between Outputs.
            int deviceId = GetPrinterDeiceId();
            if (!m_bAccountFound)
            {
                SetCloudAPIResult(string.Empty, string.Empty);
                return;
            }

            // A missing file counts as a connection failure here. The empty result recorded by
            // FileUpload is kept.
            if (!FileUpload(sUploadFileFullPath))
            {
                throw new SasConnectedException();
            }

            SasClpController sasMan = SasClpController.GetInstance;
            List<UploadCompleteResponseFileInfo> UloadCompleteResponseList = GetUploadCompleteFileInfo(sUploadFileFullPath);
            sasMan.UploadCompleteRequest(m_sThreadId, m_oULCompleteData.PrintReqId, UloadCompleteResponseList, false);
            if (sasMan.GetSasAccessException != null)
            {
                SetCloudAPIResult(sasMan.Data.UploadCompleteResponse?.Status.ToString());

                throw new SasConnectedException();
            }

            int code = sasMan.Data.UploadCompleteResponse.Status;
            // 200 records success. 400 and 410 hand the named file to the upload retry. Any other
            // status is recorded and aborts.
            switch (code)
            {
                case 200:
                    SetCloudAPIResult(sasMan.Data.UploadCompleteResponse.Status.ToString());
                    break;
                case 400:
                case 410:
                    RetryUploadCompleteRequestError(sasMan.Data.UploadCompleteResponse.error_file_name, sasMan.Data.UploadCompleteResponse.Status);
                    break;
                default:
                    SetCloudAPIResult(sasMan.Data.UploadCompleteResponse.Status.ToString());

                    throw new SasConnectedException();
            }
        }

        /// <summary>
        /// ページ番号更新処理
        /// </summary>
        private void UpdatePageNumber()
        {
            // Example: 5 becomes 6. The wrap applies only above 999999: 999999 becomes 1000000,
            // and only the following call resets it to 0.
            m_nPageNumber = m_nPageNumber > 999999 ? 0 : m_nPageNumber + 1;
        }

        /// <summary>
        /// デバイスID取得処理
        /// </summary>
        /// <returns></returns>
        private int GetPrinterDeiceId()
        {
            // A missing or failed lookup leaves the flag false and the result -1, which callers
            // check through m_bAccountFound.
            m_bAccountFound = false;
            int nDeviceId = -1;
            SasClpController sasMan = SasClpController.GetInstance;
            void FindPrinterMethod()
            {

                // With no account name, the printer is matched by its configured device ID. A
                // configured ID of -1 never matches.
                if (string.IsNullOrEmpty(m_sCloudPrintAccountName))
                {
                    //デバイスIDから名前を探す
                    foreach (SasClpDataDeviceIdAndAccount printResponsePrinter in sasMan.Data.SasClpDataDeviceIdAndAccountList)
                    {
                        if (printResponsePrinter.DeviceId == m_nCloudPrintDeviceID && m_nCloudPrintDeviceID != -1)
                        {
                            m_bAccountFound = true;
                            nDeviceId = printResponsePrinter.DeviceId;
                            break;
                        }
                    }
                }
                else
                {
                    //第１優先　プリンターグループとプリンター名　両方見る。
                    foreach (SasClpDataDeviceIdAndAccount printResponsePrinter in sasMan.Data.SasClpDataDeviceIdAndAccountList)
                    {
                        // With an account name, the first entry whose account matches wins. If a
                        // group name is configured, that entry's group must match too.
                        if (printResponsePrinter.AccountName.Equals(m_sCloudPrintAccountName))
                        {
                            //プリンターグループが空白なら、抽出終了
                            if (!string.IsNullOrEmpty(m_sCloudPrintGroupName))
                            {
                                if (m_sCloudPrintGroupName.Equals(printResponsePrinter.GroupName))
                                {
                                    m_bAccountFound = true;
                                    nDeviceId = printResponsePrinter.DeviceId;
                                    break;
                                }
                            }
                            else
                            {
                                m_bAccountFound = true;
                                nDeviceId = printResponsePrinter.DeviceId;
                                break;
                            }
                        }
                    }
                }
            }

            // The controller's cache is tried first. The list is searched only when the cached
            // printer list is non-empty.
            sasMan.GetPrintersFromCache();

            if (sasMan.Data.Printers != null && sasMan.Data.Printers.Count > 0)
            {
                // 見つかったかどうか
                FindPrinterMethod();
            }

            //キャッシュファイルから探してなかったら、直接SasにPrinterリストを取得
            if (nDeviceId == -1)
            {
                // If the cache gives no device, the printer list is fetched from the service. An
                // access error or a non-200 status throws.
                sasMan.GetPrintersOnlyPrinterList(m_sThreadId, false, false);
                if (sasMan.GetSasAccessException != null)
                {
                    SetCloudAPIResult(sasMan.Data.PrintersResponse?.Status.ToString());

                    throw new SasConnectedException();
                }

                if (sasMan.Data.PrintersResponse.Status != 200)
                {
                    SetCloudAPIResult(sasMan.Data.PrintersResponse.Status.ToString());

                    throw new SasConnectedException();
                }


                //Sasからリスト取得しても0の場合
                if (sasMan.Data.Printers == null || sasMan.Data.Printers.Count < 1)
                {
                    SetCloudAPIResult(string.Empty, string.Empty);
                    return -1;
                }
                // 見つかったかどうか
                FindPrinterMethod();
            }
            return nDeviceId;
        }

        private bool FileUpload(string sUploadFileFullPath)
        {
            SasClpController sasMan = SasClpController.GetInstance;

            // A missing path or file returns false. Upload-complete retries rely on this to spot
            // file names that do not exist locally.
            if (string.IsNullOrEmpty(sUploadFileFullPath) || !System.IO.File.Exists(sUploadFileFullPath))
            {
                SetCloudAPIResult(string.Empty, string.Empty);
                return false;
            }

            string sasKei_sharedAccessSignature = m_oULCompleteData.SharedAccessSignature;
            string sasKei_directoryUrl = m_oULCompleteData.DirectoryUrl;

            string fileName = System.IO.Path.GetFileName(sUploadFileFullPath);
            // Directory URL, file name and signature are joined by plain concatenation, in that
            // order, with nothing inserted between them.
            string uploadFileUrl = sasKei_directoryUrl + fileName + sasKei_sharedAccessSignature;
            try
            {
                sasMan.UploadFile(m_sThreadId, uploadFileUrl, sUploadFileFullPath, false);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                throw;
            }

            if (sasMan.GetSasAccessException != null)
            {
                //Azure エラーレスポンスをセット
                SetCloudAPIResult(null, sasMan.GetSasAccessException.Message);
                throw new SasConnectedException();
            }

            // Only HTTP 201 Created counts as success. Any other status, including 200, is
            // recorded and aborts.
            if (sasMan.Data.UploadFileResponse.StatusCode != System.Net.HttpStatusCode.Created)
            {
                SetCloudAPIResult(sasMan.Data.UploadFileResponse.StatusCode.ToString());

                throw new SasConnectedException();
            }

            return true;
        }

        /// <summary>
        /// Cloudプリンタ関連のエラー情報を設定。
        /// </summary>
        /// <param name="sCode"></param>
        /// <param name="sMessage"></param>
        private void SetCloudAPIResult(string sCode = null, string sMessage = null)
        {
            SasClpController sasMan = SasClpController.GetInstance;

            bool bNetExeption = false;
            // Both arguments given means they are used as they stand. Otherwise code and message
            // are taken from the controller's stored exception, if there is one.
            if (sCode == null || sMessage == null)
            {

                if (sasMan.GetSasAccessException != null)
                {
                    Exception ex = sasMan.GetSasAccessException;
                    if (ex is SasException exception)
                    {
                        sCode = exception.ErrorResponse.Status.ToString();
                        sMessage = exception.DetailMessage;
                    }
                    else if (ex is System.Net.WebException webException)
                    {
                        // For a web error the message is cleared and the result is flagged as a
                        // network error. The code is cleared only when an HTTP response exists;
                        // otherwise it stays as passed, which may be null.
                        if (webException.Response as System.Net.HttpWebResponse != null)
                        {
                            sCode = string.Empty;
                        }
                        sMessage = string.Empty;
                        bNetExeption = true;
                    }
                    else
                    {
                        sCode = string.Empty;
                        sMessage = ex.Message;
                    }
                }
                else
                {
                    // Without a stored exception, missing parts become empty. Example:
                    // SetCloudAPIResult("404") gives code "404" with an empty message.
                    sCode = sCode ?? string.Empty;
                    sMessage = sMessage ?? string.Empty;
                }
            }

            m_oCloudAPIResult = new TELRIVIA.MLComponent.CloudAPIResult(sCode, sMessage, bNetExeption);
        }

        /// <summary>
        /// SAS制御用の例外クラス
        /// </summary>
        private class SasConnectedException : Exception
        {
            public SasConnectedException() : base()
            {

            }
        }
    }


}
