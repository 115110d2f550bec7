/*
 * Turns each CLP operation into one POST on a path under api/v1/clp/, typed by its matching
 * response class, and uses the inherited SasApi Post for the actual exchange. ClpApi adds no
 * fields of its own, so each call depends only on its request and on what SasApi holds.
 * PrintRequestResponse supplies the print_req_id that the upload, completion, download, refresh,
 * finish and cancel requests carry.
 */
using TELRIVIA.MLV5.Common.Transfer.Sas;

namespace TELRIVIA.MLV5.Common.Transfer.SasClp
{
    /// <summary>
    /// CLP API。アップロード完了と完了通知は 400/410 を error_file_name 付きの応答として返す
    /// </summary>
    public class ClpApi : SasApi
    {
        /// <summary>
        /// Ends in a slash because endpoint names are appended directly: "api/v1/clp/" + "printers"
        /// gives "api/v1/clp/printers".
        /// </summary>
        private const string ApiPath = "api/v1/clp/";

        /// <summary>
        /// Takes the base Request, so a caller can pass either a bare Request or a PrintersRequest
        /// with group_id and include_child_group.
        /// </summary>
        public PrintersResponse Printers(Request request)
        {
            return Post<PrintersResponse>(ApiPath + "printers", request);
        }

        public PrintersDeviceIdResponse PrintersDeviceId(PrintersDeviceIdRequest request)
        {
            return Post<PrintersDeviceIdResponse>(ApiPath + "printers_device_id", request);
        }

        public PrintRequestResponse PrintRequest(PrintRequestRequest request)
        {
            return Post<PrintRequestResponse>(ApiPath + "print_request", request);
        }

        public UploadCompleteResponse UploadComplete(UploadCompleteRequest request)
        {
            // Passes 400 and 410 to Post besides the path and request. RequestComplete passes the
            // same pair and no other method here passes any, so the two calls should change
            // together.
            return Post<UploadCompleteResponse>(ApiPath + "upload_complete", request, 400, 410);
        }

        public PrintRequestCompleteResponse RequestComplete(PrintRequestCompleteRequest request)
        {
            return Post<PrintRequestCompleteResponse>(ApiPath + "request_complete", request, 400, 410);
        }

        public DownloadCompleteResponse DownloadComplete(DownloadCompleteRequest request)
        {
            return Post<DownloadCompleteResponse>(ApiPath + "download_complete", request);
        }

        public RefreshUrlResponse RefreshUrl(RefreshUrlRequest request)
        {
            return Post<RefreshUrlResponse>(ApiPath + "refresh_url", request);
        }

        public PrintFinishResponse PrintFinish(PrintFinishRequest request)
        {
            return Post<PrintFinishResponse>(ApiPath + "print_finish", request);
        }

        public PrintPauseResponse PrintPause(PrintPauseRequest request)
        {
            return Post<PrintPauseResponse>(ApiPath + "print_pause", request);
        }

        public PrintResumeResponse PrintResume(PrintResumeRequest request)
        {
            return Post<PrintResumeResponse>(ApiPath + "print_resume", request);
        }

        public PrintCancelResponse PrintCancel(PrintCancelRequest request)
        {
            return Post<PrintCancelResponse>(ApiPath + "print_cancel", request);
        }

        public PasscodeResponse Passcode(PasscodeRequest request)
        {
            return Post<PasscodeResponse>(ApiPath + "passcode", request);
        }
    }
}
