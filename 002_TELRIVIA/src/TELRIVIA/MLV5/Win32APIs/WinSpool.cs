/*
 * P/Invoke declarations for the Windows spooler calls that send raw bytes to a printer. They are
 * used in order: OpenPrinter, then StartDocPrinter at level 1, StartPagePrinter, WritePrinter,
 * EndPagePrinter, EndDocPrinter and ClosePrinter. Each call returns false on failure, and because
 * SetLastError is set, the error code can be read with Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace TELRIVIA.MLV5.Win32APIs
{
    /// <summary>
    /// winspool.drv の P/Invoke 宣言 (RAW データのスプール出力に使うもの)
    /// </summary>
    internal static class WinSpool
    {
        /// <summary>
        /// DOC_INFO_1
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DOC_INFO
        {
            public string pDocName;
            public string pOutputFile;
            /// <summary>
            /// With "RAW" the spooler passes the bytes on unchanged. A null pOutputFile sends them
            /// to the printer's port instead of a file.
            /// </summary>
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int Level, [In, MarshalAs(UnmanagedType.LPStruct)] DOC_INFO pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// dwWritten can be less than dwCount, so a caller must compare the two.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);
    }
}
