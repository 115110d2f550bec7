/*
 * Presents ComponentController to COM clients. Almost every property and method forwards unchanged
 * to one controller instance, and the controller's six status events are re-raised as this class's
 * own events, which COM clients receive through IMLComponentEvent. The constructor must run in
 * this order: load MLComponentSettings.xml from the assembly folder or fall back to defaults,
 * apply font and GC options from those settings, create the controller with the settings and a
 * ComponentException it throws through, then subscribe to its events. ConvertCommunicationError
 * maps low-level communication codes onto ConstBase.Error values, and the IObjectSafety methods
 * enable neither the untrusted-caller nor the untrusted-data option.
 */
using TELRIVIA.MLV5;
using TELRIVIA.MLV5.Common.App.Data;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.MLV5.Common.File.Data;
using TELRIVIA.MLV5.Common.Print;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using ReturnCode = TELRIVIA.MLComponent.ConstBase.Error;
using Thread = System.Threading.Thread;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients reach members through
    /// the implemented interfaces. ComSourceInterfaces publishes the events below as
    /// connection-point events of IMLComponentEvent. Clients register and create the object by its
    /// Guid and ProgId, so changing either breaks existing registrations.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3BBFA06C-B0C7-49CF-A38A-AF9DCF0AB60C")]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IMLComponentEvent))]
    [ProgId("MLComponent.MLComponent")]
    public class MLComponent : IMLComponent, IObjectSafety
    {

        #region 定数定義

        /// <summary>
        /// Extends ConstBase with Event, which numbers the six controller events 1–6 in the same
        /// order the constructor subscribes to them.
        /// </summary>
        private class Const : ConstBase
        {
            public struct Event
            {
                public const int OutputStatus = 1;
                public const int ExOutputStatus = 2;
                public const int SendDataStatus = 3;
                public const int RecvStatus = 4;
                public const int CutStatus = 5;
                public const int CancelStatus = 6;
            }
        }

        #endregion

        #region データ構造体、列挙体定義

        private class CanParam
        {
            public CanParam()
            {
            }
        }
        private class OutParam
        {
            public MethodTypes MethodType
            {
                get;
                set;
            }
            public OutputParam OutputParam
            {
                get;
                set;
            }
            public string StringCommand
            {
                get;
                set;
            }
            public byte[] ByteCommand
            {
                get;
                set;
            }
            public int InputDataType
            {
                get;
                set;
            }
            public int Length
            {
                get;
                set;
            }
            public string EndChar
            {
                get;
                set;
            }
            public OutParam()
            {
            }
        }
        private class PrintThreadArgArgument
        {
            public OutputParam OutputParam
            {
                get;
                set;
            }
            public int Result
            {
                get;
                set;
            }
            public PrintThreadArgArgument()
            {
            }
        }
        /// <summary>出力(Output)メソッドの呼出し時に指定されたパラメータの格納クラス</summary>
        private class OutputParam : OutputParamBase
        {
            /// <summary>印字データの型</summary>
            public PrnDataTypes PrnDataType
            {
                get;
                set;
            }
            /// <summary>Form Overlay のタイプ</summary>
            public FormoverlayTypes Formoverlay
            {
                get;
                set;
            }
            public OutCutTypes OutCutType
            {
                get;
                set;
            }

            public OutputParam()
            {
            }
        }
        private class SendDataStatusParam
        {
            public int Result
            {
                get;
                set;
            }
            public int InputDataType
            {
                get;
                set;
            }
            public byte[] InputData
            {
                get;
                set;
            }
            public SendDataStatusParam()
            {
            }
        }
        private class OutputStatusParam
        {
            public int StatusID
            {
                get;
                set;
            }
            public string JobName
            {
                get;
                set;
            }
            public int Result
            {
                get;
                set;
            }
            public OutputStatusParam()
            {
            }
        }
        private class RecvStatusParam
        {
            public string Status
            {
                get;
                set;
            }
            public int Result
            {
                get;
                set;
            }
            public RecvStatusParam()
            {
            }
        }
        /// <summary>
        /// These delegates define the public event signatures; each one matches the parameters of
        /// the controller handler that re-raises it, so arguments pass straight through.
        /// </summary>
        public delegate void CancelStatusDelegate(int Result);
        public delegate void CutStatusDelegate(int Result);
        public delegate void ExOutputStatusDelegate(int Result);
        /// <summary>
        /// Nine values named after the public operations of this class, from Output through Cut.
        /// </summary>
        private enum MethodTypes
        {
            Output,
            OutputHeader,
            OutputTail,
            ExOutput,
            ExOutputB,
            SendStringData,
            SendRawData,
            GetStatus,
            Cut
        }
        public delegate void OutputStatusDelegate(int StatusID, string JobName, int Result);
        public delegate void RecvStatusDelegate(string Status, int Result);
        public delegate void SendDataStatusDelegate(int Result, object InputData);

        #endregion

        #region メンバ変数

        /// <summary>
        /// Built once in the constructor from the executing assembly's version and read back only
        /// through Version.
        /// </summary>
        private string m_sVersion;
        /// <summary>
        /// Never null after construction, because LoadSetting assigns either the deserialized file
        /// or a default instance.
        /// </summary>
        private MLComponentSettings m_oMLComponentSettings;
        /// <summary>
        /// The only lock in this class, taken by the Version getter.
        /// </summary>
        private object m_oLock;
        /// <summary>
        /// Set once in the constructor and reached by every forwarding member through the private
        /// Controller property.
        /// </summary>
        private ComponentController m_oComponentController;
        /// <summary>
        /// Handed to the controller so it can raise errors as MLComponentException.
        /// </summary>
        private ComponentException m_oComponentException;

        #endregion

        #region MLComponentコンストラクタ

        /// <summary>
        /// A public parameterless constructor, as COM creation requires; all setup, including
        /// reading the settings file, happens here.
        /// </summary>
        public MLComponent()
        {

            // AssemblyName.Version formats as four dot-separated numbers, which are appended after
            // the fixed prefix.
            m_sVersion = "Multi LABELIST Component, Version " + Assembly.GetExecutingAssembly().GetName().Version;

            string sComponentFolder = string.Empty;
            try
            {
                // EscapedCodeBase is a URI, so it is parsed and turned into a local path before
                // its directory is taken. If any step throws, the folder stays empty, and
                // Path.Combine in LoadSetting then yields the bare file name, which is resolved
                // against the current directory.
                sComponentFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);
            }
            catch
            {
            }

            // Must run before the lines below, which read m_oMLComponentSettings; LoadSetting
            // always assigns it, falling back to defaults.
            LoadSetting(sComponentFolder);

            // Applies the default culture name plus the design font name, font size and fallback
            // flag from the settings; the fourth and fifth arguments are fixed at an empty string
            // and 0.0.
            WindowsFontTypeFaces.Setting(
                LibCulture.GetMLDefaultCultureName(),
                m_oMLComponentSettings.DesignDefaultWindowsFontName,
                m_oMLComponentSettings.DesignDefaultWindowsFontSize,
                string.Empty,
                0.0D,
                m_oMLComponentSettings.IsEnableFallBackFont);

            m_oLock = new object();
            m_oComponentException = new ComponentException();
            // The controller receives the settings and the exception raiser when it is created;
            // every property and method below assumes this object exists.
            m_oComponentController = new ComponentController(EnumComponentType.MLComponent, m_oMLComponentSettings, m_oComponentException);

            // Subscribing only after construction means any event the controller raised inside its
            // own constructor would not reach listeners of this class; each handler below simply
            // re-raises.
            m_oComponentController.OutputStatus += m_oComponentController_OutputStatus;
            m_oComponentController.ExOutputStatus += m_oComponentController_ExOutputStatus;
            m_oComponentController.SendDataStatus += m_oComponentController_SendDataStatus;
            m_oComponentController.RecvStatus += m_oComponentController_RecvStatus;
            m_oComponentController.CutStatus += m_oComponentController_CutStatus;
            m_oComponentController.CancelStatus += m_oComponentController_CancelStatus;

        }

        #endregion

        #region 外部参照 プロパティ定義

        /// <summary>
        /// Every property in this region except Version forwards to the controller, so any storing
        /// or checking of values happens there. HeaderFile, TailFile, OutBufferCount and
        /// CloudAPIResult have getters only.
        /// </summary>
        public string Setting
        {
            get
            {
                return Controller.Setting;
            }
            set
            {
                Controller.Setting = value;
            }
        }
        public Protocols Protocol
        {
            get
            {
                return Controller.Protocol;
            }
            set
            {
                Controller.Protocol = value;
            }
        }
        public int Timeout
        {
            get
            {
                return Controller.Timeout;
            }
            set
            {
                Controller.Timeout = value;
            }
        }
        public bool ExOutputAckCheck
        {
            get
            {
                return Controller.ExOutputAckCheck;
            }
            set
            {
                Controller.ExOutputAckCheck = value;
            }
        }
        public int StatusID
        {
            get
            {
                return Controller.StatusID;
            }
            set
            {
                Controller.StatusID = value;
            }
        }
        public string JobName
        {
            get
            {
                return Controller.JobName;
            }
            set
            {
                Controller.JobName = value;
            }
        }
        public string LayoutFile
        {
            get
            {
                return Controller.LayoutFile;
            }
            set
            {
                Controller.LayoutFile = value;
            }
        }
        public string PrnData
        {
            get
            {
                return Controller.PrnData;
            }
            set
            {
                Controller.PrnData = value;
            }
        }
        public PrnDataTypes PrnDataType
        {
            get
            {
                return Controller.PrnDataType;
            }
            set
            {
                Controller.PrnDataType = value;
            }
        }
        public string Darkness
        {
            get
            {
                return Controller.Darkness;
            }
            set
            {
                Controller.Darkness = value;
            }
        }
        public string Speed
        {
            get
            {
                return Controller.Speed;
            }
            set
            {
                Controller.Speed = value;
            }
        }
        public string Offset
        {
            get
            {
                return Controller.Offset;
            }
            set
            {
                Controller.Offset = value;
            }
        }
        public int MultiCut
        {
            get
            {
                return Controller.MultiCut;
            }
            set
            {
                Controller.MultiCut = value;
            }
        }
        public bool SortMark
        {
            get
            {
                return Controller.SortMark;
            }
            set
            {
                Controller.SortMark = value;
            }
        }
        public bool EjectCut
        {
            get
            {
                return Controller.EjectCut;
            }
            set
            {
                Controller.EjectCut = value;
            }
        }
        public bool HeaderTailSetting
        {
            get
            {
                return Controller.HeaderTailSetting;
            }
            set
            {
                Controller.HeaderTailSetting = value;
            }
        }
        /// <summary>
        /// Read-only through this class; COM clients cannot assign it here.
        /// </summary>
        public string HeaderFile
        {
            get
            {
                return Controller.HeaderFile;
            }
        }
        public string TailFile
        {
            get
            {
                return Controller.TailFile;
            }
        }
        public FormoverlayTypes Formoverlay
        {
            get
            {
                return Controller.Formoverlay;
            }
            set
            {
                Controller.Formoverlay = value;
            }
        }
        public string LayoutNameCaption
        {
            get
            {
                return Controller.LayoutNameCaption;
            }
            set
            {
                Controller.LayoutNameCaption = value;
            }
        }
        public int TotalQtyCaption
        {
            get
            {
                return Controller.TotalQtyCaption;
            }
            set
            {
                Controller.TotalQtyCaption = value;
            }
        }
        public string TaxRate
        {
            get
            {
                return Controller.TaxRate;
            }
            set
            {
                Controller.TaxRate = value;
            }
        }
        /// <summary>
        /// The one property not forwarded: it returns the string built in the constructor, under
        /// m_oLock.
        /// </summary>
        public string Version
        {
            get
            {
                lock (m_oLock)
                {
                    return m_sVersion;
                }
            }
        }
        public int OutBufferCount
        {
            get
            {
                return Controller.OutBufferCount;
            }
        }
        public OutCutTypes OutCut
        {
            get
            {
                return Controller.OutCut;
            }
            set
            {
                Controller.OutCut = value;
            }
        }
        public bool Siwake
        {
            get
            {
                return Controller.Siwake;
            }
            set
            {
                Controller.Siwake = value;
            }
        }
        public string CloudAuthSettings
        {
            get
            {
                return Controller.CloudAuthSettings;
            }
            set
            {
                Controller.CloudAuthSettings = value;
            }
        }
        public string CloudAPIResult
        {
            get
            {
                return Controller.CloudAPIResult;
            }
        }
        public string CloudAuthProxy
        {
            get
            {
                return Controller.CloudAuthProxy;
            }
            set
            {
                Controller.CloudAuthProxy = value;
            }
        }
        /// <summary>
        /// Returns the controller created in the constructor; every forwarding member goes through
        /// this getter.
        /// </summary>
        private ComponentController Controller
        {
            get
            {
                return m_oComponentController;
            }
        }
        #endregion

        #region 外部参照 コンポーネントコントローラ メソッド定義

        /// <summary>
        /// Each method in this region passes its arguments to the controller and returns its result
        /// unchanged, adding no checks or locking of its own.
        /// </summary>
        public int OpenPort(int SyncMode)
        {
            return Controller.OpenPort(SyncMode);
        }
        public int ClosePort()
        {
            return Controller.ClosePort();
        }
        public int Output()
        {
            return Controller.Output();
        }
        public int OutputHeader()
        {
            return Controller.OutputHeader();
        }
        public int OutputTail()
        {
            return Controller.OutputTail();
        }
        public int ExOutput(string Command)
        {
            return Controller.ExOutput(Command);
        }
        /// <summary>
        /// Command is passed by ref, so the caller sees any array the controller assigns to it.
        /// </summary>
        public int ExOutputB(ref byte[] Command)
        {
            return Controller.ExOutputB(ref Command);
        }
        /// <summary>
        /// Returns object, which COM interop marshals as a VARIANT; the concrete type is whatever
        /// the controller returns, as with SendStringData and SendRawData.
        /// </summary>
        public object ExInput(int Type, int Length)
        {
            return Controller.ExInput(Type, Length);
        }
        public int ExInputCount()
        {
            return Controller.ExInputCount();
        }
        public object SendStringData(int Type, string Command, int Length, string EndChar)
        {
            return Controller.SendStringData(Type, Command, Length, EndChar);
        }
        public object SendRawData(int Type, ref byte[] Command, int Length, string EndChar)
        {
            return Controller.SendRawData(Type, ref Command, Length, EndChar);
        }
        public int GetStatus(ref string Status)
        {
            return Controller.GetStatus(ref Status);
        }
        public int Cut()
        {
            return Controller.Cut();
        }
        public int SendCancel()
        {
            return Controller.SendCancel();
        }
        public string GetPrinter()
        {
            return Controller.GetPrinter();
        }
        public bool IsColorPrinter()
        {
            return Controller.IsColorPrinter();
        }
        public int GetHeaderLayoutFile(ref string HeadLayout)
        {
            return Controller.GetHeaderLayoutFile(ref HeadLayout);
        }
        public int GetTailLayoutFile(ref string TailLayout)
        {
            return Controller.GetTailLayoutFile(ref TailLayout);
        }
        public int GetInputFields(ref int InputCount, ref object InputStatus)
        {
            return Controller.GetInputFields(ref InputCount, ref InputStatus);
        }
        public int SetPrnDataField(string Name, string Data)
        {
            return Controller.SetPrnDataField(Name, Data);
        }
        public string[] GetPrnDataArray()
        {
            return Controller.GetPrnDataArray();
        }
        public int SetPrnDataArray(ref string[] PrnDataArray)
        {
            return Controller.SetPrnDataArray(ref PrnDataArray);
        }
        public int Authenticate(string Key, string LocalPath)
        {
            return Controller.Authenticate(Key, LocalPath);
        }
        public object EnumerateBluetoothDevices(int Timeout)
        {
            return Controller.EnumerateBluetoothDevices(Timeout);
        }
        public int AuthenticateBluetoothDevice(string Address, string PIN, int Timeout)
        {
            return Controller.AuthenticateBluetoothDevice(Address, PIN, Timeout);
        }
        public int GetDriverNameList(int PrinterDriverType, ref string DriverNameList)
        {
            return Controller.GetDriverNameList(PrinterDriverType, ref DriverNameList);
        }
        public int GetPrinterSpoolStatus(int PrinterDriverType, string PrinterDriverName, ref string PrinterSpoolStatus)
        {
            return Controller.GetPrinterSpoolStatus(PrinterDriverType, PrinterDriverName, ref PrinterSpoolStatus);
        }
        public int PrinterSpoolPause(int PrinterDriverType, string PrinterDriverName, int PauseType)
        {
            return Controller.PrinterSpoolPause(PrinterDriverType, PrinterDriverName, PauseType);
        }
        /// <summary>
        /// DocumentName is optional; callers that omit it pass an empty string on to the
        /// controller.
        /// </summary>
        public int ClearPrintJob(int PrinterDriverType, string PrinterDriverName, string DocumentName = "")
        {
            return Controller.ClearPrintJob(PrinterDriverType, PrinterDriverName, DocumentName);
        }

        #endregion

        #region 設定値読込

        private void LoadSetting(string sComponentFolder)
        {

            // Starts from defaults, so a missing file leaves default settings in place.
            MLComponentSettings oMLComponentSettings = new MLComponentSettings();

            try
            {
                string sMLComponentSettings = Path.Combine(sComponentFolder, "MLComponentSettings.xml");

                // Only an existing file is read; its absence is not treated as an error.
                if (System.IO.File.Exists(sMLComponentSettings) == true)
                {
                    // Opened read-only with FileShare.Read, so other readers of the same settings
                    // file are not blocked while it is open.
                    using (Stream oStream = new FileStream(sMLComponentSettings, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer oSerializer = new XmlSerializer(typeof(MLComponentSettings));
                        // XmlSerializer maps the XML elements onto MLComponentSettings; a
                        // malformed file throws and is caught below.
                        oMLComponentSettings = (MLComponentSettings)oSerializer.Deserialize(oStream);
                    }
                }
            }
            catch (Exception ex)
            {
                string sMessage = ex.Message;
                // Any read or parse failure resets to a fresh default instance, so construction
                // continues.
                oMLComponentSettings = new MLComponentSettings();
            }

            // Assigned on every path, so m_oMLComponentSettings is never null after this method
            // returns.
            m_oMLComponentSettings = oMLComponentSettings;

            // Passes the forced-collection flag and threshold, then the only-once flag, to
            // LibSystemResource; this happens again on every construction.
            LibSystemResource.SetGcCollectForcedThreshold(
                m_oMLComponentSettings.IsEnableGcCollectForced,
                m_oMLComponentSettings.GcCollectForcedThreshold);
            LibSystemResource.SetOnlyOnceGcCollect(
                m_oMLComponentSettings.IsEnableOnlyOnceGcCollect);
        }

        #endregion

        #region 内部コントロールからのエラーコードを変換する

        public static int ConvertCommunicationError(int nCommunicationError)
        {
            // Checked before the switch, so Communication_unsupported always maps to
            // CODE_DONOT_SUPORT (55).
            if (nCommunicationError == Communication.Communication_unsupported)
                return ReturnCode.CODE_DONOT_SUPORT;

            switch (nCommunicationError)
            {
                case Communication.Communication_ErrorOpen: return ReturnCode.COMMUNICATION_OPEN;
                case Communication.Communication_ErrorSend: return ReturnCode.COMMUNICATION_SEND;
                case Communication.Communication_ErrorSendTimeOut: return ReturnCode.COMMUNICATION_SENDTIMEOUT;
                case Communication.Communication_ErrorReceived: return ReturnCode.COMMUNICATION_RECV;
                // Two cases share one result: a zero-length receive and a receive timeout both
                // become COMMUNICATION_RECVTIMEOUT (10).
                case Communication.Communication_ErrorReceiveZero:
                case Communication.Communication_ErrorReceiveTimeOut: return ReturnCode.COMMUNICATION_RECVTIMEOUT;
                case Communication.Communication_ErrorReceivedNak: return ReturnCode.COMMUNICATION_NAK_RECV;
                // Any code not matched above becomes CODE_UNKNOWN_ERROR1 (201). For example,
                // Communication_ErrorSend gives 7, while an unmapped value gives 201.
                default:
                    {
                        return ReturnCode.CODE_UNKNOWN_ERROR1;
                    }
            }
        }
        #endregion

        #region 非同期処理(印字ジョブ)

        private void m_oComponentController_OutputStatus(int StatusID, string JobName, int Result)
        {
            // The null-conditional invoke drops the event when nobody subscribed; otherwise
            // handlers run synchronously on whichever thread the controller raised it on. The
            // other five relays follow the same pattern.
            OutputStatus?.Invoke(StatusID, JobName, Result);
        }

        #endregion

        #region 非同期処理(ExOutput)

        private void m_oComponentController_ExOutputStatus(int Result)
        {
            ExOutputStatus?.Invoke(Result);
        }

        #endregion

        #region 非同期処理(ExInput)

        private void m_oComponentController_SendDataStatus(int Result, object InputData)
        {
            // InputData passes through as object, so its type is whatever the controller supplies.
            SendDataStatus?.Invoke(Result, InputData);
        }

        #endregion

        #region 非同期処理(GetStatus)

        private void m_oComponentController_RecvStatus(string Status, int Result)
        {
            RecvStatus?.Invoke(Status, Result);
        }

        #endregion

        #region 非同期処理(Cut)

        private void m_oComponentController_CutStatus(int Result)
        {
            CutStatus?.Invoke(Result);
        }

        #endregion

        #region 非同期処理(SendCancel)

        private void m_oComponentController_CancelStatus(int Result)
        {
            CancelStatus?.Invoke(Result);
        }

        #endregion

        #region 非同期処理イベント（印字ジョブ）

        /// <summary>
        /// Raised only by the relay handlers above; COM clients subscribe through the
        /// IMLComponentEvent source interface.
        /// </summary>
        public event OutputStatusDelegate OutputStatus;

        #endregion

        #region 非同期処理イベント（ExOutput）

        public event ExOutputStatusDelegate ExOutputStatus;

        #endregion

        #region 非同期処理イベント（ExInput）

        public event SendDataStatusDelegate SendDataStatus;

        #endregion

        #region 非同期処理イベント（GetStatus）

        public event RecvStatusDelegate RecvStatus;

        #endregion

        #region 非同期処理イベント（カット要求直後）

        public event CutStatusDelegate CutStatus;

        #endregion

        #region 非同期処理イベント（送信ジョブのキャンセル直後）

        public event CancelStatusDelegate CancelStatus;

        #endregion

        #region IObjectSafety メンバ

        /// <summary>The caller is trusted.</summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        /// <summary>Data used to initialize the object is safe.</summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        /// <summary>The method succeeded.</summary>
        private const int S_OK = 0;
        /// <summary>The option is not supported.</summary>
        private const uint E_FAIL = 0x80004005;

        /// <summary>
        /// ファイル・プリンタ・認証を操作するため、信頼されない呼び出し元・データに対して安全とはしない
        /// </summary>
        public uint GetInterfaceSafetyOptions(ref System.Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            // Reports that no safety option is supported or enabled, for whichever interface riid
            // names.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;

            // Returns S_OK even though both outputs are zero, so the query itself succeeds.
            return S_OK;
        }

        public uint SetInterfaceSafetyOptions(ref System.Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // Fails only when the caller asks to enable the untrusted-caller or untrusted-data
            // bit. Mask 0x3 with enabled 0x1 gives 0x1 and E_FAIL, while mask 0x3 with enabled 0
            // gives 0 and S_OK.
            return (dwOptionSetMask & dwEnabledOptions & (INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA)) == 0 ? S_OK : E_FAIL;
        }

        private static object m_oSyncCommonSettings = new object();
        /// <summary>共通設定</summary>
        private static CommonSettings m_oCommonSettings = null;
        #endregion
    }
}
