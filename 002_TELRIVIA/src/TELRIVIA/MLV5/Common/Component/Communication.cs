/*
 * Defines the shared contract and codes for printer transports. It holds the single-byte protocol
 * control characters, the status bytes a printer reports, and the integer result codes that
 * callers get back. Derived classes implement opening, closing, sending and status reading. This
 * base class only stores the timeout, protocol and ACK-check settings, and maps a status byte to a
 * result code in CheckStatus. The constructor sets defaults through the properties, so the TimeOut
 * range check also applies to the initial value.
 */
namespace TELRIVIA.MLV5.Common.Component
{
    internal abstract class Communication
    {
        #region コード定義

        #region PC→ﾌﾟﾘﾝﾀ

        /// <summary>
        /// STX, ETX, ENQ, ACK and NAK carry the standard ASCII control-character values: start of
        /// text, end of text, enquiry, acknowledge and negative acknowledge.
        /// </summary>
        protected const byte STX = 0x02;
        protected const byte ETX = 0x03;
        protected const byte ENQ = 0x05;
        protected const byte ACK = 0x06;
        protected const byte NAK = 0x15;

        #endregion

        #region PC⇔ﾌﾟﾘﾝﾀ

        /// <summary>
        /// Status bytes from the printer. CheckStatus treats the four offline variants, 0x30 to
        /// 0x33, as one case: each of them yields Communication_ErrorOffline.
        /// </summary>
        protected const byte Communication_Offline = 0x30;

        protected const byte Communication_Offline_RibonNearEnd = 0x31;

        protected const byte Communication_Offline_BufferFull = 0x32;

        protected const byte Communication_Offline_RibonNearEnd_BufferFull = 0x33;

        /// <summary>
        /// These four buffer-near-full states, for receiving, printing, waiting and editing, all
        /// map to Communication_ErrorBufferNearFull in CheckStatus.
        /// </summary>
        protected const byte Communication_Receive_BufferNearFull = 0x43;

        protected const byte Communication_Printing_BufferNearFull = 0x49;

        protected const byte Communication_Waiting_BufferNearFull = 0x4F;

        protected const byte Communication_Editing_BufferNearFull = 0x55;

        /// <summary>
        /// When the ribbon is also near its end, the four buffer-near-full states map to
        /// Communication_ErrorRibonEnd_BufferNearFull instead.
        /// </summary>
        protected const byte Communication_Receive_RibonNearEnd_BufferNearFull = 0x44;

        protected const byte Communication_Printing_RibonNearEnd_BufferNearFull = 0x4A;

        protected const byte Communication_Waiting_RibonNearEnd_BufferNearFull = 0x50;

        protected const byte Communication_Editing_RibonNearEnd_BufferNearFull = 0x56;

        /// <summary>
        /// From here on, each status byte has exactly one matching result code in CheckStatus. For
        /// example, 0x62 (head open) becomes -10.
        /// </summary>
        protected const byte Communication_BufferOver = 0x61;

        protected const byte Communication_HeadOpen = 0x62;

        protected const byte Communication_PaperEnd = 0x63;

        protected const byte Communication_RibonEnd = 0x64;

        protected const byte Communication_MediaError = 0x65;

        protected const byte Communication_SensorError = 0x66;

        protected const byte Communication_HeadError = 0x67;

        protected const byte Communication_CutterError = 0x6A;

        protected const byte Communication_OtherError = 0x6B;
        #endregion

        /// <summary>
        /// These protected codes share values with the public ones; for example, ErrorAccess and
        /// ErrorOpen are both -1. A bare -1 therefore does not show which set it came from.
        /// </summary>
        protected const int Communication_ErrorAccess = -1;
        protected const int Communication_ErrorParameter = -2;
        protected const int Communication_ErrorAlreadyOpen = -3;
        protected const int Communication_ErrorFoundAccessPoint = -4;

        /// <summary>
        /// Public results: 0 means success, and every failure is negative. Transports return -99
        /// for operations they do not support, as GetStatus does in the cloud and document
        /// transports.
        /// </summary>
        public const int Communication_Success = 0;
        public const int Communication_ErrorOpen = -1;
        public const int Communication_ErrorSend = -2;
        public const int Communication_ErrorReceived = -3;
        public const int Communication_ErrorReceiveTimeOut = -4;
        public const int Communication_ErrorReceivedNak = -5;
        public const int Communication_ErrorOffline = -6;
        public const int Communication_ErrorBufferNearFull = -7;
        public const int Communication_ErrorRibonEnd_BufferNearFull = -8;
        public const int Communication_ErrorBufferOver = -9;
        public const int Communication_ErrorHeadOpen = -10;
        public const int Communication_ErrorPaperEnd = -11;
        public const int Communication_ErrorRibonEnd = -12;
        public const int Communication_ErrorMedia = -13;
        public const int Communication_ErrorSensor = -14;
        public const int Communication_ErrorHead = -15;
        public const int Communication_ErrorCutter = -16;
        public const int Communication_ErrorOther = -17;
        public const int Communication_ErrorReceiveZero = -18;
        public const int Communication_ErrorProtocol = -19;
        public const int Communication_ErrorSendTimeOut = -20;
        public const int Communication_ErrorBTDeviceSearch = -21;
        public const int Communication_ErrorBTIgnoreAddress = -22;
        public const int Communication_ErrorBTIncorrectPIN = -23;
        public const int Communication_ErrorBTAuthenticate = -24;
        public const int Communication_ErrorSASConnected = -25;
        public const int Communication_ErrorSASTimeout = -26;
        public const int Communication_ErrorClpNotFound = -27;
        public const int Communication_ErrorSASException = -28;
        public const int Communication_unsupported = -99;

        #endregion

        #region 定数

        /// <summary>
        /// Upper limit for TimeOut, in milliseconds. 600000 ms is ten minutes.
        /// </summary>
        protected const long timeOutMaximum = 600000;

        /// <summary>
        /// The constructor applies this default of 5000 ms, which is five seconds.
        /// </summary>
        protected const long timeOutDefault = 5000;

        protected const int protocolDefault = 0;

        #endregion

        #region クラス

        /// <summary>
        /// The constructor selects Status3, the first of the three protocols.
        /// </summary>
        public enum Protocols
        {
            Status3,
            Status4,
            QRZP,
        }

        #endregion

        #region 変数

        /// <summary>
        /// Because this field is protected, derived classes can assign it directly and skip the
        /// range check that the TimeOut setter applies.
        /// </summary>
        protected long timeOutValue;

        private Protocols protocolValue;

        /// <summary>
        /// Backing field for OutputAckCheck. The constructor sets it to true.
        /// </summary>
        private bool OutputAckCheckValue;

        #endregion

        #region メソッド

        /// <summary>
        /// オープン
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// クローズ
        /// </summary>
        public abstract bool Close();

        /// <summary>
        /// 出力
        /// </summary>
        public abstract int Output(byte[] byteArray, int ackCount);

        /// <summary>
        /// ステータスチェック付き出力
        /// </summary>
        public abstract int StatusCheckOutput(byte[] byteArray, out byte[] status, int ackCount);

        /// <summary>
        /// ステータス取得
        /// </summary>
        public abstract int GetStatus(out byte[] status);

        /// <summary>
        /// 入力データ取得
        /// </summary>
        public abstract byte[] GetInputData(int length);

        /// <summary>
        /// 入力データ数取得
        /// </summary>
        public abstract int GetInputCount();

        /// <summary>
        /// 初期化
        /// </summary>
        public Communication()
        {
            // 5000 lies inside 0..600000, so the setter accepts it and timeoutValue starts at five
            // seconds.
            TimeOut = timeOutDefault;
            Protocol = Protocols.Status3;
            OutputAckCheck = true;
        }

        /// <summary>
        /// ﾀｲﾑｱｳﾄ 
        /// </summary>
        /// <value>0 - 600000 (msec)</value>
        public long TimeOut
        {
            set
            {
                // An out-of-range value is ignored without error, and the previous timeout stays
                // in place. For example, setting -1 or 600001 after construction leaves 5000.
                if ((0 <= value) && (value <= Communication.timeOutMaximum))
                {
                    timeOutValue = value;
                }
            }

            get
            {
                return timeOutValue;
            }
        }

        /// <summary>
        /// ﾌﾟﾛﾄｺﾙ
        /// </summary>
        public Protocols Protocol
        {
            set
            {
                protocolValue = value;
            }

            get
            {
                return protocolValue;
            }
        }

        /// <summary>ブロック送信の応答受信有無</summary>
        /// <value>true = Send added ACK, false = Not Send added ACK</value>
        public bool OutputAckCheck
        {
            set
            {
                OutputAckCheckValue = value;
            }

            get
            {
                return OutputAckCheckValue;
            }
        }

        /// <summary>
        /// 出力開始
        /// </summary>
        /// <returns></returns>
        public virtual bool StartDoc()
        {
            // By default StartDoc and EndDoc do nothing and report success. Transports that need
            // per-document steps override them.
            return true;
        }

        /// <summary>
        /// 出力終了
        /// </summary>
        /// <returns></returns>
        public virtual bool EndDoc()
        {
            return true;
        }

        /// <summary>
        /// 共有メモリからステータスを取得 
        /// </summary>
        /// <param name="status">ステータス</param>
        protected int CheckStatus(byte status)
        {
            // Success is the fallback, so any byte not listed below returns 0. This includes 0x00
            // and the buffer-near-full-free online states.
            int ret = Communication.Communication_Success;

            // Worked example: a status of 0x31 (offline, ribbon near end) matches this first group
            // and returns -6. A status of 0x4A matches the third group and returns -8.
            if ((status == Communication.Communication_Offline)
                || (status == Communication.Communication_Offline_RibonNearEnd)
                || (status == Communication.Communication_Offline_BufferFull)
                || (status == Communication.Communication_Offline_RibonNearEnd_BufferFull))
            {
                ret = Communication.Communication_ErrorOffline;
            }
            else if ((status == Communication.Communication_Receive_BufferNearFull)
                || (status == Communication.Communication_Printing_BufferNearFull)
                || (status == Communication.Communication_Waiting_BufferNearFull)
                || (status == Communication.Communication_Editing_BufferNearFull))
            {
                ret = Communication.Communication_ErrorBufferNearFull;
            }
            else if ((status == Communication.Communication_Receive_RibonNearEnd_BufferNearFull)
                || (status == Communication.Communication_Printing_RibonNearEnd_BufferNearFull)
                || (status == Communication.Communication_Waiting_RibonNearEnd_BufferNearFull)
                || (status == Communication.Communication_Editing_RibonNearEnd_BufferNearFull))
            {
                ret = Communication.Communication_ErrorRibonEnd_BufferNearFull;
            }
            else if (status == Communication.Communication_BufferOver)
            {
                ret = Communication.Communication_ErrorBufferOver;
            }
            else if (status == Communication.Communication_HeadOpen)
            {
                ret = Communication.Communication_ErrorHeadOpen;
            }
            else if (status == Communication.Communication_PaperEnd)
            {
                ret = Communication.Communication_ErrorPaperEnd;
            }
            else if (status == Communication.Communication_RibonEnd)
            {
                ret = Communication.Communication_ErrorRibonEnd;
            }
            else if (status == Communication.Communication_MediaError)
            {
                ret = Communication.Communication_ErrorMedia;
            }
            else if (status == Communication.Communication_SensorError)
            {
                ret = Communication.Communication_ErrorSensor;
            }
            else if (status == Communication.Communication_HeadError)
            {
                ret = Communication.Communication_ErrorHead;
            }
            else if (status == Communication.Communication_CutterError)
            {
                ret = Communication.Communication_ErrorCutter;
            }
            else if (status == Communication.Communication_OtherError)
            {
                ret = Communication.Communication_ErrorOther;
            }

            // Only a single byte is examined. Callers must pick out the status byte from a longer
            // reply before calling.
            return ret;
        }

        #endregion
    }
}
