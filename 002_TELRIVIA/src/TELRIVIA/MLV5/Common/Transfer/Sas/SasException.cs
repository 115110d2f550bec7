/*
 * Wraps a parsed SAS error body in a WebException, so handlers that catch WebException also catch
 * SAS errors, while handlers that catch SasException can read ErrorResponse and DetailMessage.
 */
using System.Net;
using Newtonsoft.Json;

namespace TELRIVIA.MLV5.Common.Transfer.Sas
{
    /// <summary>
    /// SAS のエラーレスポンス本体 {"code","message","detail"}
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>HTTPステータスコード</summary>
        [JsonIgnore]
        public int Status { get; set; }
        public string code { get; set; }
        public string message { get; set; }
        public string detail { get; set; }
    }

    /// <summary>
    /// SAS がエラーを応答した場合の例外
    /// </summary>
    public class SasException : WebException
    {
        /// <summary>
        /// Yields the message "SAS error", a null Response and an empty DetailMessage.
        /// </summary>
        public SasException() : this(null, new ErrorResponse())
        {
        }

        /// <summary>
        /// Message falls back to "SAS error" when the body has no message, and the WebException
        /// status is always ProtocolError. Response is taken from the inner exception and is null
        /// without one. A null oErrorResponse throws NullReferenceException here.
        /// </summary>
        public SasException(WebException oInner, ErrorResponse oErrorResponse)
            : base(oErrorResponse.message ?? "SAS error", oInner, WebExceptionStatus.ProtocolError, oInner?.Response)
        {
            ErrorResponse = oErrorResponse;
        }

        public ErrorResponse ErrorResponse { get; }

        /// <summary>詳細メッセージ（detail、無ければ message）</summary>
        public string DetailMessage
        {
            get { return ErrorResponse.detail ?? ErrorResponse.message ?? string.Empty; }
        }
    }
}
