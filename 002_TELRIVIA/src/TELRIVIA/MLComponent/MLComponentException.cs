using System;
using System.Runtime.InteropServices;

namespace TELRIVIA.MLComponent
{
	/// <summary>
	/// Exception handed to COM clients; its HResult carries the component's error code.
	/// </summary>
	[Serializable()]
	[ClassInterface(ClassInterfaceType.None),
	Guid("FBAE077E-F371-411F-8805-8849E9A6EC3B"),
	ComVisible(true),
	ProgId("MLComponent.MLComponentException")]
	public class MLComponentException : Exception, IMLComponentException, IObjectSafety
	{
		#region IObjectSafety 実装

		/// <summary>The caller is trusted.</summary>
		private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
		/// <summary>Data used to initialize the object is safe.</summary>
		private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
		/// <summary>The method succeeded.</summary>
		private const int S_OK = 0;

		/// <summary>
		/// Retrieves a range of supported safety options for the specified interface.
		/// </summary>
		public uint GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
		{
			// Both flags are reported as supported and enabled for any riid, and
			// SetInterfaceSafetyOptions accepts every request. This is the opposite of
			// MLComponent, which reports neither flag.
			pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
			pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

			return S_OK;
		}

		/// <summary>
		/// Retrieves a range of supported safety options for the specified interface.
		/// </summary>
		public uint SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
		{
			return S_OK;
		}

		#endregion

		public MLComponentException(int nHResult, string sMessage)
			: base(sMessage)
		{
			// unchecked is needed because 0x80040200 does not fit in int. Code 52 gives
			// 0x80040234, and code 912 gives 0x80040590.
			base.HResult = unchecked((int)0x80040200) + nHResult;
		}

		public int Number
		{
			get
			{
				// Reverses the constructor: 0x80040234 - 0x80040000 - 0x200 = 52. This holds only
				// while HResult still has the value set in the constructor.
				return base.HResult - unchecked((int)0x80040000) - 0x200;
			}
		}
	}

    /// <summary>
    /// SASの情報を格納したクラス
    /// </summary>
    [Serializable]
    public class CloudAPIResult
    {
        /// <summary>
        /// Resultを取得できなかった時のコード
        /// </summary>
        public const int Code_FaultGetResult = 0;
        /// <summary>
        /// Messageのみ取得できた時のコード
        /// </summary>
        public const int Code_GetOnlyMessage = 1;

        /// <summary>
        /// These attributes apply to IsWebException, not to the comment below them; the property is
        /// left out of both XML and JSON output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        /// <Summary>
        /// 取得したエラーがHTTPクライアントのものだった時true
        /// </Summary>
        public bool IsWebException { get; set; } = false;
        /// <summary>
        /// SASから返却されたStatusコード
        /// </summary>
        public string Code { get; set; } = string.Empty;
        /// <summary>
        /// SASから返却されたメッセージ
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CloudAPIResult() { }

        /// <summary>
        /// プロパティを設定するコンストラクタ
        /// </summary>
        /// <param name="code">Status</param>
        /// <param name="message">Message</param>
        /// <param name="isWebException">取得したエラーがHTTPクライアントのものだった時true</param>
        public CloudAPIResult(string code, string message, bool isWebException)
        {
            this.Code = code;
            this.Message = message;
            this.IsWebException = isWebException;
            // For an HTTP client error, the given code and message are discarded and both stay
            // empty.
            if (isWebException)
            {
                this.Code = string.Empty;
                this.Message = string.Empty;
            }
        }

        /// <summary>
        /// Jsonデータを取得する
        /// </summary>
        /// <returns>JsonString</returns>
        public override string ToString()
        {
            // Escaped \r and \n sequences in the JSON text are turned back into real line breaks,
            // so a message with line breaks shows them as actual breaks.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this).Replace(@"\r", "\r").Replace(@"\n", "\n");
        }
    }
}
