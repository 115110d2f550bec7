/*
 * Request bodies for the CLP endpoints. Each class derives from Request and adds only the fields
 * its endpoint needs, under lowercase snake_case names. Printer-level calls (detail, print
 * request, pause, resume) identify the printer by clp_device_id, while calls about one job
 * identify it by print_req_id.
 */
using System.Collections.Generic;
using TELRIVIA.MLV5.Common.Transfer.Sas;

namespace TELRIVIA.MLV5.Common.Transfer.SasClp
{
    /// <summary>プリンタ一覧（グループ指定）</summary>
    public class PrintersRequest : Request
    {
        public int group_id { get; set; }
        public int include_child_group { get; set; }
    }

    /// <summary>プリンタdetail</summary>
    public class PrintersDeviceIdRequest : Request
    {
        public int clp_device_id { get; set; }
    }

    /// <summary>印刷リクエスト</summary>
    public class PrintRequestRequest : Request
    {
        public int clp_device_id { get; set; }
        public string document_name { get; set; }
        /// <summary>
        /// save_file and scan_virus are plain ints rather than bools, so they are held and sent as
        /// numbers.
        /// </summary>
        public int save_file { get; set; }
        public int scan_virus { get; set; }
    }

    /// <summary>アップロード完了通知</summary>
    public class UploadCompleteRequest : Request
    {
        public int print_req_id { get; set; }
        /// <summary>
        /// Reuses the file entry type from ClpResponse, so each item carries file_name and
        /// md5_checksum.
        /// </summary>
        public List<UploadCompleteResponseFileInfo> file_infos { get; set; }
    }

    /// <summary>プリントリクエスト完了通知</summary>
    public class PrintRequestCompleteRequest : Request
    {
        public int print_req_id { get; set; }
        public int file_count { get; set; }
    }

    /// <summary>ダウンロード完了通知</summary>
    public class DownloadCompleteRequest : Request
    {
        public int print_req_id { get; set; }
        public string file_name { get; set; }
    }

    /// <summary>URL再取得</summary>
    public class RefreshUrlRequest : Request
    {
        public int print_req_id { get; set; }
    }

    /// <summary>印刷完了通知</summary>
    public class PrintFinishRequest : Request
    {
        public int print_req_id { get; set; }
    }

    /// <summary>印刷キャンセル要求</summary>
    public class PrintCancelRequest : Request
    {
        public int print_req_id { get; set; }
    }

    /// <summary>印刷停止要求</summary>
    public class PrintPauseRequest : Request
    {
        public int clp_device_id { get; set; }
    }

    /// <summary>印刷再開要求</summary>
    public class PrintResumeRequest : Request
    {
        public int clp_device_id { get; set; }
    }

    /// <summary>パスコード</summary>
    public class PasscodeRequest : Request
    {
        /// <summary>
        /// These are the same three credentials that SasTransfer.Authenticate copies from the
        /// connection settings into its AuthenticateRequest.
        /// </summary>
        public string company_id { get; set; }
        public string login_id { get; set; }
        public string password { get; set; }
    }
}
