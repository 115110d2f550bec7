/*
 * Wraps one raw print request received from the cloud print service and exposes its document name
 * and request ID, with fallbacks when no request is held. SetPrintReq can replace the request at
 * any time, and every read property consults the current request, so their values follow it.
 * IsCanceling is a separate flag not tied to the request and is not reset when the request is
 * replaced.
 */
namespace TELRIVIA.MLV5.Common.CloudPrinter
{
    /// <summary>
    /// CLPのプリントリクエスト１件をキャッシュするためのクラス
    /// </summary>
    public class SasCplDataPrinterJob
    {
        //--- メンバ変数
        private Transfer.SasClp.PrintRequestResponsePrintReq _printReq;

        //--- プロパティ（リクエストに含まれるのではあるが、都合上でも。）
        /// <summary>印刷オブジェクト名</summary>
        public string DocumentName
        {
            get
            {
                // With no request held this returns an empty string instead of throwing; for a
                // held request, document_name is returned as it is, null included.
                if(_printReq == null)
                {
                    return string.Empty;
                }
                return _printReq.document_name;
            }
        }
        /// <summary>印刷リクエストID</summary>
        public int JobId
        {
            get
            {
                if (_printReq == null)
                {
                    // A missing request reads as ID 0, so this cannot be told apart from a request
                    // whose own print_req_id is 0.
                    return 0;
                }
                return _printReq.print_req_id;
            }
        }
        /// <summary>ステータス文字列</summary>
        public string Status
        {
            get
            {
                if(_printReq == null)
                {
                    return string.Empty;
                }
                return GetStatusString();
            }

        }

        /// <summary>キャンセル中フラグ</summary>
        public bool IsCanceling
        {
            get;
            set;
        }

        //--- コンストラクタ
        /// <summary>コンストラクタ</summary>
        public SasCplDataPrinterJob()
        {
            // Stores null, so every read property returns its fallback until SetPrintReq is given
            // a request.
            SetPrintReq(null);
        }
        /// <summary>コンストラクタ(printReq指定付き)</summary>
        /// <param name="printReq">CLPのprintjobで受け取った生データ</param>
        public SasCplDataPrinterJob(Transfer.SasClp.PrintRequestResponsePrintReq printReq)
        {
            SetPrintReq(printReq);
        }

        /// <summary>印刷リクエストをセットする</summary>
        /// <param name="printReq">CLPのprintjobで受け取った生データ</param>
        public void SetPrintReq(Transfer.SasClp.PrintRequestResponsePrintReq printReq)
        {
            // Null is accepted here and returns the object to the same empty state as the
            // parameterless constructor.
            _printReq = printReq;
        }

        /// <summary>印刷リクエストを取り出す</summary>
        /// <returns>CLPのprintjobで受け取った生データ</returns>
        public Transfer.SasClp.PrintRequestResponsePrintReq GetPrintReq()
        {
            return _printReq;
        }

        //--- 内部関数


        private string GetStatusString()
        {
            return string.Empty;
        }
    }
}
