/*
 * Finds and writes to a USB printer. SetUsbPrintDevicePath walks the present USB printing
 * interfaces through SetupAPI and stores the first path that DevicePathCheck keeps in the shared
 * static DevicePath. sendData writes a byte array to the mSendPort handle in pieces of at most
 * MaxBytesToWrite bytes. Each piece uses overlapped IO and is waited on before the next one
 * starts, so the data arrives in order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TELRIVIA.MLV5.Common.Component
{
    internal partial class CommunicationUsb
    {
        // USB printing device interface class (GUID_DEVINTERFACE_USBPRINT)
        private static readonly Guid UsbPrintInterfaceGuid = new Guid("28d78fad-5a12-11d1-ae5b-0000f803a8c2");

        /// <summary>
        /// Enumerates the present USB printing interfaces and sets DevicePath to the first one that
        /// DevicePathCheck accepts for productId and serialNo. Throws IOException when none does.
        /// </summary>
        private static unsafe void SetUsbPrintDevicePath(string productId, string serialNo)
        {
            // The GUID is copied to a local so its address can be taken: a static readonly field
            // is movable and cannot be addressed without fixed.
            var guid = UsbPrintInterfaceGuid;
            // DIGCF_PRESENT limits the set to connected devices, and DIGCF_DEVICEINTERFACE makes
            // the GUID an interface class, not a setup class.
            var deviceInfoSet = SetupDiGetClassDevs((GUID*)&guid, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            // A null handle and INVALID_HANDLE_VALUE (-1) are both treated as failure.
            if (deviceInfoSet == IntPtr.Zero || deviceInfoSet == new IntPtr(-1))
            {
                throw new IOException();
            }

            // The finally block frees the info set on every exit: a match returned from inside the
            // loop, the final throw, or an exception.
            try
            {
                var interfaceData = new SP_DEVICE_INTERFACE_DATA();
                // cbSize must hold the structure size before the enumeration call, or the call
                // fails.
                interfaceData.cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));
                // The loop ends at the first index where enumeration returns false, which is the
                // end of the list.
                for (uint i = 0; SetupDiEnumDeviceInterfaces(deviceInfoSet, null, (GUID*)&guid, i, &interfaceData); i++)
                {
                    uint requiredSize = 0;
                    // This first call passes no buffer and is made only to learn requiredSize, so
                    // its false result is expected and ignored.
                    SetupDiGetDeviceInterfaceDetail(deviceInfoSet, &interfaceData, null, 0, &requiredSize, null);
                    // The first 4 bytes of the detail are the cbSize DWORD, so a size of 4 or less
                    // leaves no room for a path.
                    if (requiredSize <= 4)
                    {
                        continue;
                    }

                    // new byte[] is zero-filled, and the 2 extra bytes give a UTF-16 NUL after the
                    // path even if the returned text has none.
                    var detailBuffer = new byte[requiredSize + 2];
                    fixed (byte* pDetail = detailBuffer)
                    {
                        // cbSize is the size of the fixed part: 8 on 64-bit, 6 on 32-bit
                        ((SP_DEVICE_INTERFACE_DETAIL_DATA*)pDetail)->cbSize = (IntPtr.Size == 8) ? 8u : 6u;
                        if (!SetupDiGetDeviceInterfaceDetail(deviceInfoSet, &interfaceData, (SP_DEVICE_INTERFACE_DETAIL_DATA*)pDetail, requiredSize, null, null))
                        {
                            continue;
                        }

                        // The path starts right after the 4-byte cbSize and is read as
                        // NUL-terminated UTF-16.
                        var devicePath = new string((char*)(pDetail + 4));
                        var devicePathPart = devicePath.Split('#');
                        if (devicePathPart.Length < 3)
                        {
                            continue;
                        }

                        // The overload depends on which filters are given: serial number with
                        // product ID, product ID alone, or neither. A devicePath that is null
                        // after the call counts as no match.
                        if (serialNo != null)
                        {
                            DevicePathCheck(ref devicePath, devicePathPart, productId, serialNo);
                        }
                        else if (productId != null)
                        {
                            DevicePathCheck(ref devicePath, devicePathPart, productId);
                        }
                        else
                        {
                            DevicePathCheck(ref devicePath, devicePathPart);
                        }

                        if (devicePath != null)
                        {
                            // The first accepted interface wins. The finally block still destroys
                            // the info set after this return.
                            DevicePath = devicePath;
                            return;
                        }
                    }
                }
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            // Reached when the enumeration ran out without any path being accepted.
            throw new IOException();
        }

        /// <summary>
        /// Writes the bytes to the send pipe in MaxBytesToWrite chunks with overlapped IO. Throws
        /// TimeoutException when a chunk does not complete within TimeOut, Win32Exception on other
        /// failures.
        /// </summary>
        private unsafe void sendData(byte[] byteArray)
        {
            // One manual-reset event serves every chunk. It is reset before each write so that an
            // earlier completion cannot satisfy a later wait.
            using (var ioEvent = new ManualResetEvent(false))
            {
                // The array stays pinned for the whole loop, so the pointer given to a pending
                // WriteFile stays valid. An empty array makes the loop run zero times.
                fixed (byte* pData = byteArray)
                {
                    for (var offset = 0; offset < byteArray.Length; offset += MaxBytesToWrite)
                    {
                        // For example, if MaxBytesToWrite is 4096, 10000 bytes are written as
                        // 4096, 4096 and 1808.
                        var length = Math.Min(MaxBytesToWrite, byteArray.Length - offset);
                        // Each chunk gets a fresh zeroed OVERLAPPED. It lives on the stack, so the
                        // write must complete before the next iteration.
                        var ol = new OVERLAPPED();
                        var dwWriteBytes = (uint)0;

                        ioEvent.Reset();
                        // The event handle goes into hEvent so the kernel signals it when the
                        // write completes. The using block keeps that handle alive.
                        ol.hEvent = ioEvent.SafeWaitHandle.DangerousGetHandle().ToPointer();
                        // A true result means the chunk finished at once, and the loop moves on
                        // without waiting.
                        if (!WriteFile(mSendPort, pData + offset, (uint)length, &dwWriteBytes, &ol))
                        {
                            var dwError = (uint)Marshal.GetLastWin32Error();
                            // ERROR_IO_PENDING only means the write was queued. Any other code is
                            // raised as a Win32Exception.
                            if (dwError != ERROR_IO_PENDING)
                            {
                                throw new Win32Exception((int)dwError);
                            }
                            // Blocks until this chunk completes or TimeOut passes, which keeps the
                            // chunks strictly in order.
                            WaitIOCompletion(mSendPort, &ol, ioEvent, length, TimeOut);
                        }
                    }
                }
            }
        }
    }
}
