/*
 * Sends raw print data to a Windows printer through the spooler. Open gets a printer handle with
 * OpenPrinter and starts one RAW spool document on it. Output wraps each byte array in a spool
 * page and writes it with WritePrinter. Close ends the document and releases the handle, so the
 * calls must run in that order. The handle field is the only shared state, and IntPtr.Zero in it
 * means no job is open. The status and input members do no I/O and return fixed values.
 */
using TELRIVIA.MLV5.Win32APIs;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using static TELRIVIA.MLV5.Win32APIs.WinSpool;
using static FoundationIF.ExceptionBase;

namespace TELRIVIA.MLV5.Common.Component
{
    class CommunicationDriver : Communication
    {
        private string printerNameValue = string.Empty;
        private string m_sLayoutFilePath = string.Empty;
        /// <summary>
        /// Spooler handle for the current job; IntPtr.Zero means nothing is open. Open, Output and
        /// Close all test it, and every path that closes the handle sets it back to IntPtr.Zero, so
        /// a repeated Close or the finalizer does nothing.
        /// </summary>
        private IntPtr m_hPrinter = IntPtr.Zero; 
        /// <summary>
        /// Read only in Open, so a new name must be set before Open to affect the job; null, empty
        /// or whitespace falls back to a fixed default name.
        /// </summary>
        private string m_sSpoolDocumentName = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationDriver(string sPrinterName)
        {
            // Only records the printer name; no spooler call happens until Open.
            PrinterName = sPrinterName;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommunicationDriver()
        {
            // Close driver port
            Close();
        }

        public string PrinterName
        {
            get { return (printerNameValue); }
            set { printerNameValue = value; }
        }

        public string LayoutPath
        {
            get { return (m_sLayoutFilePath); }
            set { m_sLayoutFilePath = value; }
        }

        public string SpoolDocumentName
        {
            get { return (m_sSpoolDocumentName); }
            set { m_sSpoolDocumentName = value; }
        }

        /// <summary>
        /// リソース取得処理
        /// </summary>
        public override void Open()
        {
            // A stored handle means a document is already started, so a second Open returns
            // without opening another handle or starting a second document.
            if(m_hPrinter != IntPtr.Zero)
            {
                return;
            }

            try
            {
                // get printer handle
                if(!WinSpool.OpenPrinter(printerNameValue, out m_hPrinter, IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                WinSpool.DOC_INFO pDocumentInfo = new WinSpool.DOC_INFO();

                if(string.IsNullOrWhiteSpace(m_sSpoolDocumentName))
                {
                    pDocumentInfo.pDocName = "MLV6 Document";
                }
                else
                {
                    pDocumentInfo.pDocName = m_sSpoolDocumentName;
                }
               
                // RAW tells the spooler to pass the bytes to the device unchanged instead of
                // rendering them through the printer driver.
                pDocumentInfo.pDataType = "RAW";
                
                // Level 1 means the structure passed is read as DOC_INFO_1, which holds the
                // document name, output file and data type.
                if (!WinSpool.StartDocPrinter(m_hPrinter, 1, pDocumentInfo))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (Exception)
            {
                // A failure after OpenPrinter leaves a live handle, so it is released here before
                // rethrowing, and reset so that a later Open starts afresh and Output and Close do
                // not touch the closed handle.
                if (m_hPrinter != IntPtr.Zero)
                {
                    WinSpool.EndDocPrinter(m_hPrinter);
                    WinSpool.ClosePrinter(m_hPrinter);
                    m_hPrinter = IntPtr.Zero;
                }

                // The Win32 error detail is not carried over: callers get a generic IOException
                // message with the Communication_ErrorFoundAccessPoint code.
                throw new CommunicationException(new IOException().Message, Communication_ErrorFoundAccessPoint);
            }
        }

        /// <summary>
        /// リソース解放処理
        /// </summary>
        public override bool Close()
        {
            // Each step has its own try, so a throw from EndDocPrinter still lets ClosePrinter
            // run. The result reflects only thrown exceptions.
            bool blnResultEndDoc = true;
            bool blnResultClosePrinter = true;

            try
            {
                // Close spool job
                if (m_hPrinter != IntPtr.Zero)
                {
                    WinSpool.EndDocPrinter(m_hPrinter);
                }
                blnResultEndDoc = true;
            }
            catch (Exception)
            {
                blnResultEndDoc = false;
            }

            try
            {
                // Close printer port
                if (m_hPrinter != IntPtr.Zero)
                {
                    WinSpool.ClosePrinter(m_hPrinter);
                    m_hPrinter = IntPtr.Zero;
                }
                blnResultClosePrinter = true;
            }
            catch (Exception)
            {
                blnResultClosePrinter = false;
            }
            return (blnResultEndDoc && blnResultClosePrinter);
        }

        /// <summary>
        /// 印刷命令出力
        /// </summary>
        /// <param name="byteArray">印刷命令情報</param>
        /// <param name="ackCount">ACK/NACK情報取得回数</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public override unsafe int Output(Byte[] byteArray, int ackCount)
        {
            int result = (int)ErrorCode.NON;

            if (m_hPrinter == IntPtr.Zero)
            {
                return (Communication_ErrorOpen);
            }

            // Records whether StartPagePrinter succeeded, so the finally block ends a page only
            // when one was begun.
            bool blnResult = false;

            try
            {
                // Start Page
                blnResult = WinSpool.StartPagePrinter(m_hPrinter);
                if (!blnResult)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // nul check
                if ((byteArray == null) || (byteArray.Length < 1))
                {
                    // A null or empty array still produces an empty page, because the page was
                    // already started and the finally block ends it; NON is returned.
                    return (result);
                }

                // write bytes
                fixed (byte* dataPtr = byteArray)
                {
                    // The fixed block pins the array so the pointer stays valid across every
                    // WritePrinter call in the loop.
                    int length = byteArray.Length;
                    int written = 0;
                    // WritePrinter may take fewer bytes than offered, so the loop resends the rest
                    // from the advanced offset. For 1000 bytes, a first call that writes 600 makes
                    // the next call start at dataPtr + 600 with 400 bytes.
                    while (written < length)
                    {
                        int writtenNow = 0;

                        IntPtr ptr = new IntPtr((void*)(dataPtr + written));

                        if (!WinSpool.WritePrinter(this.m_hPrinter, ptr, length - written, out writtenNow))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                        written += writtenNow;
                    }
                }
                return (result);
            }
            catch (Exception)
            {
                // Any failure, including the Win32Exceptions above, becomes INVALID_ENDCHANNEL;
                // the handle and document stay open, so Close is still needed.
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }
            finally
            {
                if (blnResult)
                {
                    WinSpool.EndPagePrinter(m_hPrinter);
                }
            }
        }

        /// <summary>
        /// ステータス確認付き印刷命令出力
        /// </summary>
        /// <param name="binaryArray">印刷命令情報</param>
        /// <param name="status">ステータス情報</param>
        /// <param name="ackCount">ACK/NACK情報取得回数</param>
        public override int StatusCheckOutput(byte[] binaryArray, out byte[] status, int ackCount)
        {
            // No status channel exists on the spooler path: returns UNKNOWN and a one-byte zero
            // array.
            status = new Byte[1];
            return ((int)ErrorCode.UNKNOWN);
        }

        /// <summary>
        /// ステータス情報取得
        /// </summary>
        /// <param name="status">ステータス情報</param>
        public override int GetStatus(out byte[] status)
        {
            status = new Byte[1];
            return ((int)ErrorCode.UNKNOWN);
        }

        /// <summary>
        /// 入力バッファから指定長取得
        /// </summary>
        /// <param name="length">取得情報の長さ</param>
        public override byte[] GetInputData(int length)
        {
            // Returns a zero-filled array of the requested length without reading anything; a
            // negative length throws OverflowException.
            return (new Byte[length]);
        }

        /// <summary>
        /// 入力バッファの情報長を取得
        /// </summary>
        public override int GetInputCount()
        {
            // Always reports an empty input buffer.
            return (0);
        }
    }
}
