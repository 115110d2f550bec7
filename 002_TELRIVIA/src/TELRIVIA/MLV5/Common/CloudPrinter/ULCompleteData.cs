/*
 * Holds where a print request's output may be uploaded: the request ID, the directory URL and the
 * shared access signature, all fixed at construction and read-only afterwards.
 */
namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// 印刷リクエストで得たアップロード先の情報
    /// </summary>
    public class ULCompleteData
    {
        public ULCompleteData(int nPrintReqId, string sDirectoryUrl, string sSharedAccessSignature, int nSavedType)
        {
            // The values are stored as given, so callers supply the URL already ending in "/" and
            // the signature already starting with "?".
            PrintReqId = nPrintReqId;
            DirectoryUrl = sDirectoryUrl;
            SharedAccessSignature = sSharedAccessSignature;
        }

        /// <summary>印刷リクエストID</summary>
        public int PrintReqId { get; }
        /// <summary>アップロード先ディレクトリURL（"/" で終わる）</summary>
        public string DirectoryUrl { get; }
        /// <summary>共有アクセス署名（"?" で始まる）</summary>
        public string SharedAccessSignature { get; }
    }
}
