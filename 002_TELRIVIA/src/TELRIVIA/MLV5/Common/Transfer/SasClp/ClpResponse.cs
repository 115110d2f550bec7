/*
 * Reply bodies for the CLP endpoints, each deriving from ResponseBase. The classes with no members
 * of their own exist so that every endpoint method has a distinct return type. The printer list is
 * a tree: PrintersResponse holds the root group, and each group nests its devices and
 * children_groups. Every printer is therefore reached by walking children_groups recursively from
 * the root.
 */
using System.Collections.Generic;
using TELRIVIA.MLV5.Common.Transfer.Sas;

namespace TELRIVIA.MLV5.Common.Transfer.SasClp
{
    /// <summary>CLP API の正常ステータス</summary>
    public enum HttpStatusCodeClp
    {
        /// <summary>
        /// Casting to int gives 200, so this value can be compared directly with a numeric HTTP
        /// status.
        /// </summary>
        NORMAL = 200,
    }

    /// <summary>プリンタ一覧（ルートグループ）</summary>
    public class PrintersResponse : ResponseBase
    {
        public PrintersResponseGroup groups { get; set; }
    }

    /// <summary>プリンタグループ</summary>
    public class PrintersResponseGroup
    {
        public int group_id { get; set; }
        public string group_name1 { get; set; }
        /// <summary>
        /// A list absent from the reply stays null rather than empty, so tree walks over devices
        /// and children_groups need a null check.
        /// </summary>
        public List<PrintersResponseDevice> devices { get; set; }
        public List<PrintersResponseGroup> children_groups { get; set; }
    }

    /// <summary>プリンタ</summary>
    public class PrintersResponseDevice
    {
        public int clp_device_id { get; set; }
        public string printer_name { get; set; }
        public string login_id { get; set; }
        /// <summary>
        /// Kept as the raw string from the reply; no date parsing happens here.
        /// </summary>
        public string last_login_at { get; set; }
    }

    /// <summary>プリンタdetail（状態と印刷リクエスト）</summary>
    public class PrintersDeviceIdResponse : ResponseBase
    {
        public List<PrintRequestResponsePrintReq> print_reqs { get; set; }
        public int pause_status { get; set; }
        public int device_status { get; set; }
        public string detail_status { get; set; }
    }

    /// <summary>印刷リクエスト1件</summary>
    public class PrintRequestResponsePrintReq
    {
        public int print_req_id { get; set; }
        public string document_name { get; set; }
    }

    /// <summary>印刷リクエスト（アップロード先）</summary>
    public class PrintRequestResponse : ResponseBase
    {
        public int print_req_id { get; set; }
        public string directory_url { get; set; }
        public string shared_access_signature { get; set; }
        public int saved_type { get; set; }
    }

    /// <summary>アップロードしたファイルの情報</summary>
    public class UploadCompleteResponseFileInfo
    {
        public string file_name { get; set; }
        /// <summary>
        /// Kept as a string and sent back unchanged when this type is used in
        /// UploadCompleteRequest.file_infos.
        /// </summary>
        public string md5_checksum { get; set; }
    }

    /// <summary>アップロード完了通知</summary>
    public class UploadCompleteResponse : ResponseBase
    {
        /// <summary>
        /// Comes back from the call that ClpApi posts with the extra 400 and 410 statuses, and
        /// PrintRequestCompleteResponse has the identical field.
        /// </summary>
        public string error_file_name { get; set; }
    }

    /// <summary>プリントリクエスト完了通知</summary>
    public class PrintRequestCompleteResponse : ResponseBase
    {
        public string error_file_name { get; set; }
    }

    public class DownloadCompleteResponse : ResponseBase
    {
    }

    public class RefreshUrlResponse : ResponseBase
    {
    }

    public class PrintFinishResponse : ResponseBase
    {
    }

    public class PrintPauseResponse : ResponseBase
    {
    }

    public class PrintResumeResponse : ResponseBase
    {
    }

    public class PrintCancelResponse : ResponseBase
    {
    }

    public class PasscodeResponse : ResponseBase
    {
    }
}
