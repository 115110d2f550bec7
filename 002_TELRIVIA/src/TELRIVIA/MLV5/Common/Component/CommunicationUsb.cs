/*
 * Talks to a USB device through two overlapped Win32 file handles: one opened for writing on
 * PIPE01 under DevicePath and one for reading on PIPE00. Open must succeed before Output,
 * StatusCheckOutput or GetStatus can send. Each of those drains stale input by reading with
 * TimeOut forced to 0 until a read comes back empty, then writes, then reads replies through
 * ReceiveData. ReceiveData issues one overlapped ReadFile and hands a pending read to
 * WaitIOCompletion, which polls and cancels on timeout. Replies are classified either by a
 * trailing ACK or NAK byte or as a 25-byte status block framed by STX and ETX.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using static TELRIVIA.MLV5.Common.Component.Wrapper;

namespace TELRIVIA.MLV5.Common.Component
{
    internal partial class CommunicationUsb : Communication
    {
        #region CONSTANT DEFINITION
        // USB READ/WRITE BUFFER SIZE(It is also possible with 4160 and 8192)
        private const int MaxBytesToWrite = 4096;
        /// <summary>
        /// Size of the one buffer ReceiveData passes to ReadFile, so a single ReceiveData call
        /// returns at most 4096 bytes.
        /// </summary>
        private const int ReceiveBufferSize = 4096;

        // CreateFile
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// The send handle gets GENERIC_WRITE only and the receive handle GENERIC_READ only.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// With this disposition CreateFile fails instead of creating anything when the path does
        /// not exist, so an absent device shows up as an invalid handle.
        /// </summary>
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Opening with this flag lets ReadFile return before data arrives, which is why
        /// ReceiveData has to manage an OVERLAPPED and an event.
        /// </summary>
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        // DWORD dwError = GetLastError();
        private const uint ERROR_IO_PENDING = 997;

        // USB reception waiting time
        private const int EventWaitingTime = 100; //ms

        //Flags control what is included in the device information set built by SetupDiGetClassDevs.
        private const uint DIGCF_DEFAULT = 0x00000001;         // Return only the device that is associated with the system default device interface, if one is set, for the specified device interface classes.
        private const uint DIGCF_PRESENT = 0x00000002;         // Return only devices that are currently present in the system.
        private const uint DIGCF_ALLCLASSES = 0x00000004;      // Return a list of installed devices for all device setup classes or all device interface classes.
        private const uint DIGCF_PROFILE = 0x00000008;         // Return only devices that are a part of the current hardware profile.
        private const uint DIGCF_DEVICEINTERFACE = 0x00000010; // Return devices that support device interfaces for the specified device interface classes. This flag must be set in the Flags parameter if the Enumerator parameter specifies a device instance ID.
        #endregion

        #region STRUCTURE DEFINITION
        // Device information structure
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberCanBePrivate.Local
        private unsafe struct GUID
        {
            /// <summary>
            /// Interop copy of the native 16-byte GUID (4 + 2 + 2 + 8 bytes), passed by pointer to
            /// the SetupDi functions.
            /// </summary>
            public uint Data1;
            public ushort Data2;
            public ushort Data3;
            // ReSharper disable once UnusedAutoPropertyAccessor.Local UnusedMember.Local
            public fixed byte Data4[8];
        }

        // SP_DEVICE_INTERFACE_DATA structure
        // It is a structure to return the devices information retrieved SetupDiEnumDeviceInterfaces.
        [StructLayout(LayoutKind.Sequential)]
        // ReSharper disable once InconsistentNaming
        private struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// The caller sets cbSize to the size of this struct before passing it to
            /// SetupDiEnumDeviceInterfaces, which uses it to check the layout.
            /// </summary>
            public uint cbSize;
            // ReSharper disable once InconsistentNaming
            public GUID InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        // SP_DEVICE_INTERFACE_DETAIL_DATA structure
        // It is the device path structure to be returned by SetupDiGetDeviceInterfaceDetail.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        // ReSharper disable once InconsistentNaming
        private unsafe struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            /// <summary>
            /// Only the fixed head of a variable-length native record: the UTF-16 device path
            /// continues past the two units declared here into whatever larger buffer the caller
            /// supplies.
            /// </summary>
            public uint cbSize;

            // ReSharper disable once NotAccessedField.Local
            public fixed short DevicePath[2];
        }

        // SP_DEVINFO_DATA structure
        [StructLayout(LayoutKind.Sequential)]
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberCanBePrivate.Local
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            // ReSharper disable once InconsistentNaming
            public GUID ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        // OVERLAPPED structure
        [StructLayout(LayoutKind.Sequential)]
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberCanBePrivate.Local
        private struct OVERLAPPED
        {
            /// <summary>
            /// Internal and InternalHigh are written by the kernel while the IO runs; ReceiveData
            /// zeroes them and the offsets before each read.
            /// </summary>
            public IntPtr Internal;
            public IntPtr InternalHigh;
            public uint Offset;
            public uint OffsetHigh;
            /// <summary>
            /// Raw event handle that the kernel signals when the read completes. The event behind
            /// it has to stay alive until the read has ended.
            /// </summary>
            public unsafe void* hEvent;
        }
        #endregion

        #region VARIABLE DECLARATION
        /// <summary>
        /// Starts as an owned wrapper over handle 0, which SafeFileHandle reports as invalid. Until
        /// Open succeeds, the send checks therefore return FilePointer.
        /// </summary>
        private SafeFileHandle mSendPort;
        /// <summary>
        /// Receive handle. Like the send handle, it reads as invalid until Open replaces it, so
        /// StatusOfOutput and StatusOfGetStatus return FilePointer before that.
        /// </summary>
        private SafeFileHandle mReceivePort;
        // ReSharper disable once NotAccessedField.Local
        private string productIdValue;
        // ReSharper disable once NotAccessedField.Local
        private string serialNoValue;

        // Device file pass
        // ReSharper disable once InconsistentNaming
        private static string devicePathValue;
        #endregion

        #region DLL IMPORT
        // Setupapi.dll
        [DllImport("setupapi", SetLastError = true)]
        private static extern unsafe IntPtr SetupDiGetClassDevs(GUID* ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

        /// <summary>
        /// Frees a device information set returned by SetupDiGetClassDevs. Each set obtained has to
        /// be passed here once.
        /// </summary>
        [DllImport("setupapi", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// Fills DeviceInterfaceData for interface number MemberIndex. It returns false once the
        /// index passes the last interface, which ends an enumeration.
        /// </summary>
        [DllImport("setupapi", SetLastError = true)]
        private static extern unsafe bool SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet, SP_DEVINFO_DATA* DeviceInfoData,
            GUID* InterfaceClassGuid,
            uint MemberIndex,
            SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData
            );

        /// <summary>
        /// The usual pattern is two calls: the first passes a null detail buffer to learn
        /// RequiredSize, and the second passes a buffer of that size with the header's cbSize set.
        /// </summary>
        [DllImport("setupapi", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern unsafe bool SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData,
            SP_DEVICE_INTERFACE_DETAIL_DATA* DeviceInterfaceDetailData,
            uint DeviceInterfaceDetailDataSize,
            uint* RequiredSize,
            SP_DEVINFO_DATA* DeviceInfoData
            );

        // Kernel32.dll
        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe bool GetOverlappedResult(SafeFileHandle hFile, OVERLAPPED* lpOverlapped, uint* lpNumberOfBytesTransferred, bool bWait);

        /// <summary>
        /// Cancels IO that the calling thread issued on the handle. WaitIOCompletion runs on the
        /// same thread as the ReadFile it cancels.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CancelIo(SafeFileHandle hFile);

        /// <summary>
        /// Failure is reported through IsInvalid on the returned handle rather than by an
        /// exception, and Open checks for exactly that.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            SafeFileHandle hTemplateFile
            );

        /// <summary>
        /// When passed an OVERLAPPED, the call can return false with ERROR_IO_PENDING while the
        /// transfer continues. The buffer and the OVERLAPPED must stay valid until it ends.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe bool WriteFile(
            SafeFileHandle hFile,
            void* lpBuffer,
            uint nNumberOfBytesToWrite,
            uint* lpNumberOfBytesWritten,
            OVERLAPPED* lpOverlapped
            );

        /// <summary>
        /// Same overlapped rules as WriteFile. ReceiveData keeps its buffer pinned and its
        /// OVERLAPPED alive until the read completes or is cancelled and awaited.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe bool ReadFile(
            SafeFileHandle hFile,
            void* lpBuffer,
            uint nNumberOfBytesToRead,
            uint* lpNumberOfBytesRead,
            OVERLAPPED* lpOverlapped
            );
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationUsb()
        {
            // Because this parameterless overload exists, new CommunicationUsb() binds here and
            // not to the optional-argument constructor. Both constructors leave the same state
            // when no arguments are given.
            mSendPort = new SafeFileHandle(IntPtr.Zero, true);
            mReceivePort = new SafeFileHandle(IntPtr.Zero, true);
            ProductId = null;
            SerialNo = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productId">product id</param>
        /// <param name="serialNo">serial no</param>
        public CommunicationUsb(string productId = null, string serialNo = null)
        {
            mSendPort = new SafeFileHandle(IntPtr.Zero, true);
            mReceivePort = new SafeFileHandle(IntPtr.Zero, true);
            ProductId = productId;
            SerialNo = serialNo;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommunicationUsb()
        {
            // The finalizer releases both handles if Close was never called. Close catches its own
            // exceptions, so nothing escapes onto the finalizer thread.
            Close();
        }
        #endregion

        #region PROPERTY
        /// <summary>
        /// Static, so one value is shared by every instance. Open builds both pipe paths from
        /// whatever it holds at that moment.
        /// </summary>
        public static string DevicePath
        {
            get
            {
                return devicePathValue;
            }
            // ReSharper disable once UnusedMember.Global
            set
            {
                devicePathValue = value;
            }
        }
        public string ProductId
        {
            get { return productIdValue; }
            set { productIdValue = value; }
        }
        public string SerialNo
        {
            get { return serialNoValue; }
            set { serialNoValue = value; }
        }
        #endregion



        public override void Open()
        {
            try
            {
                // Runs before the endpoint paths are built, because both are derived from
                // DevicePath. A null DevicePath makes Path.Combine throw, which the catch below
                // turns into OpenPort.
                SetUsbPrintDevicePath(ProductId, SerialNo);

                // CREATE FILE(OUTPUT)
                var outEndpoint = System.IO.Path.Combine(DevicePath, "PIPE01");
                // Share mode 0 requests exclusive access, so while this handle is held, any other
                // open of the same pipe fails.
                mSendPort = CreateFile(
                    outEndpoint,
                    GENERIC_WRITE,
                    0,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_FLAG_OVERLAPPED, // overlaped
                    new SafeFileHandle(IntPtr.Zero, true)
                    );

                // CREATE FILE(INPUT)
                var inEndpoint = System.IO.Path.Combine(DevicePath, "PIPE00");
                // Opened overlapped like the write handle, so ReceiveData can give up on a silent
                // device instead of blocking.
                mReceivePort = CreateFile(
                    inEndpoint,
                    GENERIC_READ,
                    0,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_FLAG_OVERLAPPED, // overlaped
                    new SafeFileHandle(IntPtr.Zero, true)
                    );

                //Connection port open failure
                if (mSendPort.IsInvalid || mReceivePort.IsInvalid)
                {
                    // If only one of the two opens succeeded, that handle is closed so no
                    // half-open connection is kept. Afterwards both fields are closed or invalid,
                    // and the send and receive checks report FilePointer.
                    if (!mReceivePort.IsInvalid)
                    {
                        mReceivePort.Close();
                    }

                    if (!mSendPort.IsInvalid)
                    {
                        mSendPort.Close();
                    }

                    // new IOException().Message only supplies the framework's generic IO error
                    // text.
                    throw new CommunicationException(new System.IO.IOException().Message, (int)ErrorCode.OpenPort);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a new CommunicationException carrying OpenPort and
                // only the original message. This includes the exception thrown just above and any
                // exception from Path.Combine or the API calls.
                throw new CommunicationException(ex.Message, (int)ErrorCode.OpenPort);
            }
        }


        /// <summary>
        /// Closes the two handles independently, so a failure on the send handle does not leave the
        /// receive handle open. Returns false if either Close threw. Dispose runs in every case and
        /// its exceptions are swallowed.
        /// </summary>
        public override bool Close()
        {
            var isOutPutPortClosed = true;
            var isInputPortClosed = true;

            try
            {
                // The IsClosed test lets Close run more than once, for example an explicit call
                // followed later by the finalizer.
                if (!mSendPort.IsClosed)
                {
                    mSendPort.Close();
                }
            }
            catch (Exception)
            {
                isOutPutPortClosed = false;
            }
            finally
            {
                try
                {
                    mSendPort.Dispose();
                }
                catch
                {
                }
            }

            try
            {
                if (!mReceivePort.IsClosed)
                {
                    mReceivePort.Close();
                }
            }
            catch (Exception)
            {
                isInputPortClosed = false;
            }
            finally
            {
                try
                {
                    mReceivePort.Dispose();
                }
                catch
                {
                }
            }
            // A handle that was never opened counts as closed, so a fresh instance returns true.
            return (isOutPutPortClosed && isInputPortClosed);
        }


        /// <summary>
        /// Drains stale input, sends byteArray, and then, when OutputAckCheck is set and ackCount
        /// &gt; 0, reads replies until ackCount ACKs have been counted. Returns FilePointer or
        /// ProtocolSetting before any IO, Timeout or OtherSendRecvError for a failed send, the
        /// first NAK, Timeout or ReceiveError while waiting, and otherwise Success after the wait
        /// or 0 without one.
        /// </summary>
        public override int Output(byte[] byteArray, int ackCount)
        {
            // Stays 0 when no ACKs are awaited, and that 0 becomes the return value.
            int errCode = 0;

            //Connection port is closed
            if (mSendPort.IsClosed || mSendPort.IsInvalid)
            {
                return (int)ErrorCode.FilePointer;
            }
            if (Protocol == Protocols.QRZP)
            {
                return (int)ErrorCode.ProtocolSetting;
            }

            var dummy = new byte[1];
            // TimeOut is forced to 0 for the drain, so a pending read is cancelled at the first
            // poll in which any time has passed. Each drain read therefore ends within about one
            // EventWaitingTime. The finally restores the caller's value even if a read throws.
            var saveTimeOut = TimeOut;
            TimeOut = 0;
            try
            {
                // Keeps reading until a read returns empty. Any exception from ReceiveData also
                // ends the drain, which is why the catch is empty.
                do
                {
                    dummy = ReceiveData();
                }
                while (dummy.Length != 0);
            }
            catch
            {
                //Clear the receiving buffer
            }
            finally
            {
                TimeOut = saveTimeOut;
            }

            try
            {
                // A TimeoutException from sendData maps to Timeout and any other exception to
                // OtherSendRecvError. No ACK wait happens after a failed send.
                sendData(byteArray);
            }
            catch (TimeoutException)
            {
                //Send timeout
                return (int)ErrorCode.Timeout;
            }
            catch (Exception)
            {
                //Send time out caused by system problems
                return (int)ErrorCode.OtherSendRecvError;
            }

            if (OutputAckCheck)
            {
                if (0 < ackCount)
                {
                    // Counts ACKs across all replies read. StatusOfOutput increments it only when
                    // a reply ends in ACK.
                    var receiveAckCount = 0;
                    do
                    {
                        errCode = StatusOfOutput(ref receiveAckCount);
                        // Codes other than these four, namely FilePointer and PrinterRecvErr, jump
                        // to the loop test without counting an ACK, so another reply is read.
                        // Example with ackCount = 2: replies ending ACK, then some other byte,
                        // then ACK give counts 1, 1, 2, and the loop exits with Success.
                        if (errCode != (int)ErrorCode.Success
                            && errCode != (int)ErrorCode.PrinterNack
                            && errCode != (int)ErrorCode.Timeout
                            && errCode != (int)ErrorCode.ReceiveError)
                        { continue; }
                        // NAK, Timeout (empty reply) and ReceiveError (the read threw) end the
                        // wait at once and are returned even if some ACKs were already counted.
                        if (errCode == (int)ErrorCode.PrinterNack)
                        {
                            return (int)ErrorCode.PrinterNack;
                        }
                        if (errCode == (int)ErrorCode.Timeout)
                        {
                            return (int)ErrorCode.Timeout;
                        }
                        if (errCode == (int)ErrorCode.ReceiveError)
                        {
                            return (int)ErrorCode.ReceiveError;
                        }
                    }
                    while (receiveAckCount < ackCount);
                }
            }
            return errCode;
        }


        /// <summary>
        /// Works like Output, but first queries the device with GetStatus and sends only if
        /// CheckStatus accepts status[2]. status always comes back as an array: a single zero byte
        /// on the early exits, otherwise whatever GetStatus produced.
        /// </summary>
        public override int StatusCheckOutput(byte[] binaryArray, out byte[] status, int ackCount)
        {
            var errCode = (int)ErrorCode.Success;
            //Connection port is closed
            if (mSendPort.IsClosed || mSendPort.IsInvalid)
            {
                status = new byte[1];
                return (int)ErrorCode.FilePointer;
            }

            if (Protocol == Protocols.QRZP)
            {
                status = new byte[1];
                return (int)ErrorCode.ProtocolSetting;
            }

            // GetStatus performs its own drain, ENQ send and parse. On failure its status array is
            // passed back unchanged along with its code.
            errCode = GetStatus(out status);
            if (errCode != (int)ErrorCode.Success)
            {
                return errCode;
            }

            // Only the third status byte decides whether sending may proceed. GetStatus returns
            // Success only after filling all 25 bytes, so index 2 exists here.
            errCode = CheckStatus(status[2]);
            if (errCode != (int)ErrorCode.Success)
            {
                return errCode;
            }

            //レシーブバッファのクリア
            var dummy = new byte[1];
            // The status reply has already been consumed by GetStatus, so this second drain only
            // discards anything that arrived after it.
            var saveTimeOut = TimeOut;
            TimeOut = 0;
            try
            {
                do
                {
                    dummy = ReceiveData();
                }
                while (dummy.Length != 0);
            }
            catch
            {
                //Clear the receiving buffer
            }
            finally
            {
                TimeOut = saveTimeOut;
            }

            //data transmission
            try
            {
                // Same send and error mapping as in Output. A failed send returns before any ACK
                // wait.
                sendData(binaryArray);
            }
            catch (TimeoutException)
            {
                //Send timeout
                return (int)ErrorCode.Timeout;
            }
            catch (Exception)
            {
                //Send time out caused by system problems
                return (int)ErrorCode.OtherSendRecvError;
            }


            //ACK receiving
            if (OutputAckCheck)
            {
                if (0 < ackCount)
                {
                    var receiveAckCount = 0;
                    do
                    {
                        // Same ACK loop as in Output, with the same codes ending the wait and the
                        // same codes causing another read.
                        errCode = StatusOfOutput(ref receiveAckCount);
                        if (errCode != (int)ErrorCode.Success
                            && errCode != (int)ErrorCode.PrinterNack
                            && errCode != (int)ErrorCode.Timeout
                            && errCode != (int)ErrorCode.ReceiveError)
                        { continue; }
                        if (errCode == (int)ErrorCode.PrinterNack)
                        {
                            return (int)ErrorCode.PrinterNack;
                        }
                        if (errCode == (int)ErrorCode.Timeout)
                        {
                            return (int)ErrorCode.Timeout;
                        }
                        if (errCode == (int)ErrorCode.ReceiveError)
                        {
                            return (int)ErrorCode.ReceiveError;
                        }
                    }
                    while (receiveAckCount < ackCount);
                }
            }
            // Success in both cases, because errCode still holds the Success from CheckStatus when
            // no ACKs are awaited.
            return errCode;
        }


        /// <summary>
        /// Sends one ENQ byte and parses the reply through StatusOfGetStatus. Only the send handle
        /// is checked here; a closed receive handle is caught by StatusOfGetStatus, which returns
        /// FilePointer with a one-byte status.
        /// </summary>
        public override int GetStatus(out byte[] status)
        {
            var errCode = (int)ErrorCode.Success;

            if (mSendPort.IsClosed || mSendPort.IsInvalid)
            {
                status = new byte[1];
                return (int)ErrorCode.FilePointer;
            }
            if (Protocol == Protocols.QRZP)
            {
                status = new byte[1];
                return (int)ErrorCode.ProtocolSetting;
            }

            // The entire status request is this single ControlCode.Enq byte.
            var statusRequest = new byte[1];
            statusRequest[0] = (byte)ControlCode.Enq;

            //レシーブバッファのクリア
            var dummy = new byte[1];
            var saveTimeOut = TimeOut;

            // The drain uses a zero timeout, while the reply read below uses the caller's TimeOut,
            // restored in the finally.
            TimeOut = 0;
            try
            {
                do
                {
                    dummy = ReceiveData();
                }
                while (dummy.Length != 0);
            }
            catch
            {
                // ignored
                //Clear the receiving buffer
            }
            finally
            {
                TimeOut = saveTimeOut;
            }

            //ステータスリクエストコマンド送信
            try
            {
                sendData(statusRequest);
            }
            catch (TimeoutException)
            {
                status = new byte[1];
                return (int)ErrorCode.Timeout;
            }
            catch (Exception)
            {
                status = new byte[1];
                return (int)ErrorCode.OtherSendRecvError;
            }

            //Status response reception
            errCode = StatusOfGetStatus(out status);
            return errCode;
        }

        /// <summary>
        /// Returns the result of a single ReceiveData call, whose length depends on what arrived (0
        /// to 4096 bytes) and not on length. length only sizes the zero-filled array returned when
        /// the read throws. An empty result means nothing arrived within TimeOut.
        /// </summary>
        public override byte[] GetInputData(int length)
        {
            var binaryArray = new byte[length];

            try
            {
                binaryArray = ReceiveData();
            }
            catch
            {
                // ignored
            }
            return binaryArray;
        }

        /// <summary>
        /// Always 0. Waiting input can only be discovered by reading it through GetInputData.
        /// </summary>
        public override int GetInputCount()
        {
            return 0;
        }

        /// <summary>
        /// Sets devicePath to null when the split path does not match. With a productId, part 1
        /// must equal vid_0828&amp;pid_ plus productId, and part 2 must equal serialNo. Without
        /// one, only the text of part 1 before the first &amp; must equal vid_0828, plus the same
        /// serial check. Comparisons ignore case, and devicePathPart needs at least three elements.
        /// </summary>
        private static void DevicePathCheck(ref string devicePath, string[] devicePathPart,
            string productId, string serialNo)
        {
            const string devicePathVidPart = "vid_0828";

            if (productId != null)
            {
                // Example: productId "1234" accepts part 1 "VID_0828&PID_1234" because case is
                // ignored, but rejects "vid_0828&pid_12345".
                var devicePathVidPidPart = "vid_0828&pid_" + productId;

                if ((string.Compare(
                    devicePathPart[1], devicePathVidPidPart, StringComparison.OrdinalIgnoreCase) != 0)
                    || (string.Compare(
                    devicePathPart[2], serialNo, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    devicePath = null;
                }
            }
            else
            {
                // Split('&')[0] keeps the text before the first &, so "VID_0828&PID_1234" reduces
                // to "VID_0828". A null serialNo never equals a non-null part 2, so such a path is
                // cleared.
                if ((string.Compare(
                    devicePathPart[1].Split('&')[0], devicePathVidPart, StringComparison.OrdinalIgnoreCase) != 0)
                    || (string.Compare(
                        devicePathPart[2], serialNo, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    devicePath = null;
                }
            }
        }

        /// <summary>
        /// Product-only variant: the serial segment is never examined. A null productId
        /// concatenates as empty, so only a part 1 equal to vid_0828&amp;pid_ keeps the path.
        /// </summary>
        private static void DevicePathCheck(ref string devicePath, string[] devicePathPart, string productId)
        {
            var devicePathTemp = "vid_0828&pid_" + productId;

            if (string.Compare(devicePathPart[1], devicePathTemp, StringComparison.OrdinalIgnoreCase) != 0)
            {
                devicePath = null;
            }
        }

        /// <summary>
        /// Vendor-only variant: keeps devicePath when the text of part 1 before its first &amp; is
        /// vid_0828 in any case. devicePathPart needs at least two elements.
        /// </summary>
        private static void DevicePathCheck(ref string devicePath, string[] devicePathPart)
        {
            const string devicePathTemp = "vid_0828";

            if (string.Compare(
                devicePathPart[1].Split('&')[0],
                devicePathTemp,
                StringComparison.OrdinalIgnoreCase) != 0)
            {
                devicePath = null;
            }
        }

        /// <summary>
        /// Reads one reply and classifies it by its last byte: ACK counts toward receiveAckCount
        /// and gives Success, NAK gives PrinterNack, and anything else gives PrinterRecvErr. An
        /// empty reply gives Timeout and a throwing read gives ReceiveError; neither counts an ACK.
        /// </summary>
        private int StatusOfOutput(ref int receiveAckCount)
        {
            var binaryArray = new byte[0];
            var errCode = (int)ErrorCode.Success;

            if (mReceivePort.IsClosed || mReceivePort.IsInvalid)
            {
                return (int)ErrorCode.FilePointer;
            }

            //Receiving response
            try
            {
                binaryArray = ReceiveData();
            }
            catch (Exception)
            {
                return (int)ErrorCode.ReceiveError;
            }

            if (binaryArray.Length == 0)
            {
                errCode = (int)ErrorCode.Timeout;
                return errCode;
            }

            // BoundChecking
#pragma warning disable S2583 // Conditionally executed code should be reachable
#pragma warning disable S2589 // Boolean expressions should not be gratuitous
#pragma warning disable S1764 // Identical expressions should not be used on both sides of a binary operator
            for (var i = 0; i < binaryArray.Length; i++)
            {
                // Each pass tests the final byte, so one reply adds at most one ACK. For example,
                // {X, ACK} counts one ACK, while {ACK, X} gives PrinterRecvErr when X is neither
                // ACK nor NAK.
                if (binaryArray[binaryArray.Length - 1] == (int)ControlCode.Ack)
                {
                    errCode = (int)ErrorCode.Success;
                    receiveAckCount += 1;
                    break;
                }
                else if (binaryArray[binaryArray.Length - 1] == (int)ControlCode.Nak)
                {
                    errCode = (int)ErrorCode.PrinterNack;
                    break;
                }
                // Reached only when the last byte is neither ACK nor NAK, and the outcome is the
                // same on every pass.
                errCode = (int)ErrorCode.PrinterRecvErr;
            }
#pragma warning restore S1764 // Identical expressions should not be used on both sides of a binary operator
#pragma warning restore S2589 // Boolean expressions should not be gratuitous
#pragma warning restore S2583 // Conditionally executed code should be reachable
            return errCode;
        }

        /// <summary>
        /// Parses one reply as STX, exactly 25 status bytes, then ETX. Returns FilePointer with a
        /// one-byte status if the receive handle is closed. Otherwise status is 25 bytes, left zero
        /// on ReceiveError (read threw or a marker missing), PrinterRecvFail (empty reply) or
        /// PrinterRecvErr (framed length not 25).
        /// </summary>
        private int StatusOfGetStatus(out byte[] status)
        {
            if (mReceivePort.IsClosed || mReceivePort.IsInvalid)
            {
                status = new byte[1];
                return (int)ErrorCode.FilePointer;
            }
            status = new byte[25];
            var errCode = (int)ErrorCode.Success;
            var binaryArray = new byte[0];
            //Receiving response
            try
            {
                binaryArray = ReceiveData();
            }
            catch (Exception)
            {
                return (int)ErrorCode.ReceiveError;
            }
            if (binaryArray.Length == 0)
            {
                errCode = (int)ErrorCode.PrinterRecvFail;
                return errCode;
            }
            // The scan keeps the last STX and the last ETX it sees. A status byte equal to either
            // marker therefore moves an index, and the length test below rejects the frame unless
            // the count still comes to 25.
            var stxIndex = -1;
            var etxIndex = -1;
            // BoundChecking
#pragma warning disable S2583 // Conditionally executed code should be reachable
#pragma warning disable S2589 // Boolean expressions should not be gratuitous
#pragma warning disable S1764 // Identical expressions should not be used on both sides of a binary operator
            for (var i = 0; i < binaryArray.Length; i++)
            {
                if (binaryArray[i] == (int)ControlCode.Stx)
                {
                    stxIndex = i;
                }
                if (binaryArray[i] == (int)ControlCode.Etx)
                {
                    etxIndex = i;
                }
            }
#pragma warning restore S1764 // Identical expressions should not be used on both sides of a binary operator
#pragma warning restore S2589 // Boolean expressions should not be gratuitous
#pragma warning restore S2583 // Conditionally executed code should be reachable

            if (stxIndex == -1 || etxIndex == -1)
            {
                errCode = (int)ErrorCode.ReceiveError;
                return errCode;
            }

            // Example: STX at 0 and ETX at 26 give 26 - 0 - 1 = 25, so bytes 1 through 25 are
            // copied into status[0] through status[24]. An ETX before the STX gives a negative
            // length and is rejected.
            if ((etxIndex - stxIndex - 1) == status.Length)
            {
                for (var i = 0; i < status.Length; i++)
                {
                    status[i] = binaryArray[stxIndex + 1 + i];
                }
                errCode = (int)ErrorCode.Success;
            }
            else
            {
                errCode = (int)ErrorCode.PrinterRecvErr;
                return errCode;
            }
            return errCode;
        }

        /// <summary>
        /// Performs one overlapped read and returns exactly the bytes read, possibly none. A read
        /// that completes at once returns its count directly. A pending read is waited on with the
        /// current TimeOut, and on timeout the result is an empty array. Any other ReadFile error
        /// is thrown as Win32Exception, which the callers map to their own codes or swallow.
        /// </summary>
        private unsafe byte[] ReceiveData()
        {
            byte[] binaryArray;

            // A new event per call. The using block disposes it only after any pending read has
            // completed or been cancelled and awaited, so the kernel never signals a disposed
            // event.
            using (var ioEvent = new ManualResetEvent(false))
            {
                // The OVERLAPPED is a local of this method, so the read must be finished or
                // cancelled before the method returns.
                var ol = new OVERLAPPED();

                var eventWaitHandle = ioEvent.SafeWaitHandle;
#pragma warning disable 420
                // ReSharper disable once InconsistentNaming
                ol.Offset = ol.OffsetHigh = 0;
                // ReSharper disable once InconsistentNaming
                ol.Internal = ol.InternalHigh = IntPtr.Zero;
#pragma warning restore 420
                var success = false;
                ol.hEvent = eventWaitHandle.DangerousGetHandle().ToPointer();
                // DangerousAddRef keeps the event handle from being closed while the kernel holds
                // the raw value copied into hEvent. The matching release in the finally runs only
                // when success was set.
                eventWaitHandle.DangerousAddRef(ref success);
                try
                {
                    var rcvBuffer = new byte[ReceiveBufferSize];
                    var dwReadBytes = (uint)0;
                    // fixed pins the buffer, so the address given to ReadFile stays valid for the
                    // whole overlapped read, which ends inside this block.
                    fixed (void* loRcvBuffer = rcvBuffer)
                    {
                        if (!ReadFile(mReceivePort, loRcvBuffer, (uint)rcvBuffer.Length, &dwReadBytes, &ol))
                        {
                            // GetLastWin32Error is meaningful because the import sets SetLastError
                            // = true. ERROR_IO_PENDING means the read was queued, not that it
                            // failed.
                            var dwError = (uint)Marshal.GetLastWin32Error();
                            if (dwError == ERROR_IO_PENDING)
                            {
                                try
                                {
                                    // read data
                                    dwReadBytes = WaitIOCompletion(mReceivePort, &ol, ioEvent, rcvBuffer.Length, TimeOut);
                                }
                                catch (TimeoutException)
                                {
                                    // Since no data could be received, treat the input as empty.
                                }
                            }
                            else
                            {
                                throw new Win32Exception((int)dwError);
                            }
                        }
                    }
                    // dwReadBytes is still 0 after a timeout, because the TimeoutException skips
                    // the assignment. The empty array that results is what the drain loops and
                    // StatusOfOutput treat as no data.
                    binaryArray = new byte[dwReadBytes];
                    if (0 < dwReadBytes)
                    {
                        Array.Copy(rcvBuffer, binaryArray, dwReadBytes);
                    }
                }
                finally
                {
                    if (success)
                    {
                        eventWaitHandle.DangerousRelease();
                    }
                }
            }
            return binaryArray;
        }

        /// <summary>
        /// Waits for an overlapped read to finish, polling every EventWaitingTime ms. The timeout
        /// is measured from the last time the received byte count grew, not from the start, so a
        /// slow but steady reply never times out. On timeout the pending IO is cancelled, its end
        /// awaited, and TimeoutException is thrown; otherwise the total bytes read are returned.
        /// </summary>
        private static unsafe uint WaitIOCompletion(SafeFileHandle fileHandle, OVERLAPPED* overlapped, ManualResetEvent ioEvent,
            int dataLength, long timeout)
        {
            var completion = false;
            var dwReadTotalBytes = (uint)0;
            // stayTime marks the last moment the byte count grew. Environment.TickCount counts
            // milliseconds and wraps from int.MaxValue to int.MinValue, which the else branch
            // below handles.
            var stayTime = Environment.TickCount;

            while (!completion)
            {
                // get IO complete event
                completion = ioEvent.WaitOne(EventWaitingTime, false);

                // Get processed data size (already received IO.. Need to keep getting data with GetOverlappedResult for API specification)
                uint dwIOBytes = 0;

                // With bWait false, this only samples the bytes transferred so far and does not
                // block.
                GetOverlappedResult(fileHandle, overlapped, &dwIOBytes, false);
                // Example: counts of 0, 64 and 64 over three polls reset stayTime only at the
                // second poll, so the timeout runs from that moment.
                if (dwReadTotalBytes < dwIOBytes)
                {
                    stayTime = Environment.TickCount;
                }
                dwReadTotalBytes = dwIOBytes;

                long elapsedTime;
                var currentTick = Environment.TickCount;
                // No wrap between the two readings, so a plain difference works.
                if (stayTime <= currentTick)
                {
                    elapsedTime = (long)currentTick - stayTime;
                }
                else
                {
                    // Elapsed time across the wrap, computed in long to avoid overflow. For
                    // example stayTime = int.MaxValue - 10 and currentTick = int.MinValue + 5 gives 10 + 5
                    // = 15.
                    elapsedTime = (int.MaxValue - (long)stayTime) + (currentTick - (long)int.MinValue);
                }

                // Example: with timeout 0, as in the drain loops, a poll that took any time at all
                // cancels the read. With timeout 1000, a silent device is cancelled at the first
                // poll more than 1000 ms after stayTime.
                if (timeout < elapsedTime)
                {
                    // Cancel abandoned IO and wait until it has ended, since the caller frees the
                    // OVERLAPPED, the buffer and the event once this returns.
                    CancelIo(fileHandle);
                    GetOverlappedResult(fileHandle, overlapped, &dwIOBytes, true);
                    throw new TimeoutException();
                }
            }
            // Total bytes of the completed read, as last sampled by GetOverlappedResult, after the
            // timeout test on that final pass has passed.
            return dwReadTotalBytes;
        }
    }
}
