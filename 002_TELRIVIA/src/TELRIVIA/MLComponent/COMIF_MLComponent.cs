/*
 * Declares the COM contract that scripts and native clients use to drive the component.
 * IMLComponent exposes settings as properties and operations as methods, most of which return an
 * int result code. IMLComponentEvent defines the callbacks a client sink receives.
 * IMLComponentException exposes a numeric code, and IObjectSafety redeclares the standard
 * interface that hosts query. Every member carries a fixed DispId, so late-bound callers keep
 * working only while these ids and GUIDs stay unchanged.
 */
using System;
using System.Security.Permissions;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;

namespace TELRIVIA.MLComponent
{
    /// <summary>
    /// No InterfaceType is given, so interop's default dual interface applies, and the interface
    /// can be called through the vtable or through IDispatch by DispId.
    /// </summary>
    [ComVisible(true), Guid("51A3AA48-530D-4428-BE7B-02A21D4AB864")]
    public interface IMLComponent
    {
        [DispId(1)]
        string Setting { get; set; }

        [DispId(2)]
        Protocols Protocol { get; set; }

        [DispId(3)]
        int Timeout { get; set; }

        [DispId(4)]
        bool ExOutputAckCheck { get; set; }

        [DispId(5)]
        int StatusID { get; set; }

        [DispId(6)]
        string JobName { get; set; }

        [DispId(7)]
        string LayoutFile { get; set; }

        [DispId(8)]
        string PrnData { get; set; }

        [DispId(9)]
        PrnDataTypes PrnDataType { get; set; }

        [DispId(10)]
        string Darkness { get; set; }

        [DispId(11)]
        string Speed { get; set; }

        [DispId(12)]
        string Offset { get; set; }

        [DispId(13)]
        int MultiCut { get; set; }

        [DispId(14)]
        bool SortMark { get; set; }

        [DispId(15)]
        bool EjectCut { get; set; }

        [DispId(16)]
        bool HeaderTailSetting { get; set; }

        /// <summary>
        /// HeaderFile and TailFile are read-only to COM clients.
        /// </summary>
        [DispId(17)]
        string HeaderFile { get; }

        [DispId(18)]
        string TailFile { get; }

        [DispId(19)]
        FormoverlayTypes Formoverlay { get; set; }

        [DispId(20)]
        string LayoutNameCaption { get; set; }

        [DispId(21)]
        int TotalQtyCaption { get; set; }

        [DispId(22)]
        string TaxRate { get; set; }

        [DispId(23)]
        string Version { get; }

        [DispId(24)]
        int OutBufferCount { get; }

        [DispId(25)]
        OutCutTypes OutCut { get; set; }

        [DispId(26)]
        bool Siwake { get; set; }


        /// <summary>
        /// Method ids start at 51; the gap after 26 does not affect dispatch, which matches by
        /// number only.
        /// </summary>
        [DispId(51)]
        int OpenPort(int SyncModel);

        [DispId(52)]
        int ClosePort();

        [DispId(53)]
        int Output();

        [DispId(54)]
        int OutputHeader();

        [DispId(55)]
        int OutputTail();

        [DispId(56)]
        int ExOutput(string Command);

        /// <summary>
        /// Passed by reference, so the byte array marshals as an in/out SAFEARRAY that the callee
        /// may replace.
        /// </summary>
        [DispId(57)]
        int ExOutputB(ref byte[] Command);

        /// <summary>
        /// An object return marshals as a VARIANT, so the concrete type seen by the caller depends
        /// on the implementation.
        /// </summary>
        [DispId(58)]
        object ExInput(int Type, int Length);

        [DispId(59)]
        int ExInputCount();

        [DispId(60)]
        object SendStringData(int Type, string Command, int Length, string EndChar);

        [DispId(61)]
        object SendRawData(int Type, ref byte[] Command, int Length, string EndChar);

        [DispId(62)]
        int GetStatus(ref string Status);

        [DispId(63)]
        int Cut();

        [DispId(64)]
        int SendCancel();

        [DispId(65)]
        string GetPrinter();

        [DispId(66)]
        int GetHeaderLayoutFile(ref string HeadLayout);

        [DispId(67)]
        int GetTailLayoutFile(ref string TailLayout);

        /// <summary>
        /// Both counts come back through by-reference parameters, and InputStatus is a VARIANT
        /// whose contents the implementation chooses.
        /// </summary>
        [DispId(68)]
        int GetInputFields(ref int InputCount, ref object InputStatus);

        [DispId(69)]
        int SetPrnDataField(string Name, string Data);

        /// <summary>
        /// A string array marshals to COM as a SAFEARRAY of BSTR.
        /// </summary>
        [DispId(70)]
        string[] GetPrnDataArray();

        [DispId(71)]
        int SetPrnDataArray(ref string[] PrnDataArray);

        [DispId(72)]
        bool IsColorPrinter();

        [DispId(73)]
        int Authenticate(string Key, string LocalPath);

        [DispId(74)]
        object EnumerateBluetoothDevices(int Timeout);

        [DispId(75)]
        int AuthenticateBluetoothDevice(string Address, string PIN, int Timeout);

        /// <summary>
        /// Properties 76 to 78 continue the numbering after the methods, so a DispId does not
        /// indicate whether a member is a property or a method.
        /// </summary>
        [DispId(76)]
        string CloudAuthSettings { get; set; }

        [DispId(77)]
        string CloudAPIResult { get; }

        [DispId(78)]
        string CloudAuthProxy { get; set; }

        [DispId(79)]
        int GetDriverNameList(int PrinterDriverType, ref string DriverNameList);

        [DispId(80)]
        int GetPrinterSpoolStatus(int PrinterDriverType, string PrinterDriverName, ref string PrinterSpoolStatus);

        [DispId(81)]
        int PrinterSpoolPause(int PrinterDriverType, string PrinterDriverName, int PauseType);

        /// <summary>
        /// The C# default is exported as an optional parameter, so late-bound callers may omit
        /// DocumentName.
        /// </summary>
        [DispId(82)]
        int ClearPrintJob(int PrinterDriverType, string PrinterDriverName, string DocumentName = "");
    }

    /// <summary>
    /// Declared dispatch-only, so calls on this interface go through IDispatch::Invoke, and a sink
    /// must answer DispIds 101 to 106.
    /// </summary>
    [ComVisible(true), Guid("67BAC337-E666-4805-9522-6D4CDC8116EC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMLComponentEvent
    {
        [DispId(101)]
        void OutputStatus(int StatusID, string JobName, int Result);

        [DispId(102)]
        void ExOutputStatus(int Result);

        [DispId(103)]
        void SendDataStatus(int Result, object InputData);

        [DispId(104)]
        void RecvStatus(string Status, int Result);

        [DispId(105)]
        void CutStatus(int Result);

        [DispId(106)]
        void CancelStatus(int Result);
    }

    [ComVisible(true), Guid("B17855F8-B651-40C0-8BB2-2E5C565C3E13")]
    public interface IMLComponentException
    {
        [DispId(1)]
        int Number { get; }
    }

    /// <summary>
    /// The values are implicit in declaration order, so Status3 is 0 and Status4 is 1; reordering
    /// the members changes the numbers COM clients see.
    /// </summary>
    [ComVisible(true)]
    public enum Protocols
    {
        Status3,
        Status4,
    }
    [ComVisible(true)]
    public enum PrnDataTypes
    {
        Tsv,
        Csv,
        Prn,
    }
    [ComVisible(true)]
    public enum OutCutTypes
    {
        /// <summary>
        /// Here None is 2, unlike FormoverlayTypes, where None is 0.
        /// </summary>
        Off,
        On,
        None,
    }

    [ComVisible(true)]
    public enum FormoverlayTypes
    {
        None,
        Save,
        Load,
        Auto,
    }

    /// <summary>
    /// ComImport binds to the existing COM interface by this IID; because it is IUnknown-based,
    /// calls go by vtable slot in declaration order, and the DispIds play no part.
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as a uint instead of turning failure codes into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        [DispId(10001)]
        uint GetInterfaceSafetyOptions([In] ref Guid riid,
            [MarshalAs(UnmanagedType.U4)] ref int pdwSupportedOptions,
            [MarshalAs(UnmanagedType.U4)] ref int pdwEnabledOptions);

        /// <summary>
        /// Only the option bits selected in dwOptionSetMask are set from dwEnabledOptions.
        /// </summary>
        [PreserveSig]
        [DispId(10002)]
        uint SetInterfaceSafetyOptions([In] ref Guid riid,
            [MarshalAs(UnmanagedType.U4)] int dwOptionSetMask,
            [MarshalAs(UnmanagedType.U4)] int dwEnabledOptions);
    }
}
