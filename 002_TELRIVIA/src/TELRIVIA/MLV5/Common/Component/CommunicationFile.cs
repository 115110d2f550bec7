/*
 * Writes print data to a file on disk instead of a device. Open creates a write-only FileStream
 * that truncates or appends according to WritingMode. Output writes and flushes each byte array,
 * and Close releases the stream. The stream field is null when closed and is the state these calls
 * share, so Open must come first. The status and input members do no I/O and return fixed values.
 */
using System;
using System.IO;
using static FoundationIF.ExceptionBase;

namespace TELRIVIA.MLV5.Common.Component
{
    class CommunicationFile : Communication
    {
        /// <summary>
        /// Null means closed; Open only creates a stream while this is null, and Output refuses to
        /// write while it is.
        /// </summary>
        private FileStream fileStream = null;
        private String fileNameValue = string.Empty;
        private WritingModes writingModeValue = WritingModes.Overwrite;

        /// <summary>
        /// 処理状態の書き込みモード
        /// </summary>
        public enum WritingModes
        {
            /// <summary>
            /// 上書き確認しないで上書き
            /// </summary>        
            Overwrite = 0,

            /// <summary>
            /// 最後に追加
            /// </summary>        
            Append,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationFile()
        {
            FileName = string.Empty;
            WritingMode = WritingModes.Overwrite;
            fileStream = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationFile(string fileName, WritingModes writingMode)
        {
            // Only stores the settings; the file is not touched until Open.
            FileName = fileName;
            WritingMode = writingMode;
            fileStream = null;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommunicationFile()
        {
            // Close file
            Close();
        }

        public string FileName
        {
            get { return (fileNameValue); }
            set { fileNameValue = value; }
        }

        public WritingModes WritingMode
        {
            get { return (writingModeValue); }
            set { writingModeValue = value; }
        }

        public override void Open()
        {
            // With a stream already open the call does nothing, so changes to FileName or
            // WritingMode take effect only after Close and a new Open.
            if (null == fileStream)
            {
                try
                {
                    // FileMode.Create overwrites an existing file from length zero or creates it;
                    // FileMode.Append creates a missing file and positions writes at its end.
                    FileMode fileMode = (WritingMode == WritingModes.Append) ? FileMode.Append : FileMode.Create;
                    fileStream = new FileStream(FileName, fileMode, FileAccess.Write);
                }
                catch (UnauthorizedAccessException e)
                {
                    // Exceptions map to codes by type. UnauthorizedAccessException gives
                    // Communication_ErrorAccess. ArgumentException and its subclasses, such as an
                    // empty, null or malformed path, give INVALID_TELNOINFO. IOException and its
                    // subclasses, such as FileNotFoundException or DirectoryNotFoundException,
                    // give -3. Other exception types are not caught and leave Open unwrapped.
                    throw (new CommunicationException(e.Message, Communication_ErrorAccess));
                }
                catch (ArgumentException e)
                {
                    throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_TELNOINFO));
                }
                catch (IOException e)
                {
                    throw (new CommunicationException(e.Message, -3));
                }
            }
        }

        /// <summary>
        /// Close file
        /// </summary>
        public override bool Close()
        {
            bool result = true;
            try
            {
                if (null != fileStream)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    // Cleared so later Close calls, including the finalizer's, skip the stream and
                    // Open can create a new one.
                    fileStream = null;
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return (result);
        }

        /// <summary>
        /// Printing command output
        /// </summary>
        /// <param name="byteArray">Printing command</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        public override int Output(Byte[] byteArray, int ackCount)
        {
            if (null == fileStream)
            {
                return (Communication_ErrorOpen);
            }

            try
            {
                // A null array throws inside the try and is reported as INVALID_ENDCHANNEL.
                // Flushing after each write hands the bytes to the operating system before
                // returning, so the file holds them even if Close is never called.
                fileStream.Write(byteArray, 0, byteArray.Length);
                fileStream.Flush();
            }
            catch (Exception)
            {
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }
            return ((int)ErrorCode.NON);
        }

        /// <summary>
        /// Printing command output including status check
        /// </summary>
        /// <param name="binaryArray">Printing command</param>
        /// <param name="status">Status</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        public override int StatusCheckOutput(byte[] binaryArray, out byte[] status, int ackCount)
        {
            // No status channel exists for a file: returns UNKNOWN and a one-byte zero array.
            status = new Byte[1];
            return ((int)ErrorCode.UNKNOWN);
        }

        /// <summary>
        /// Status acquisition
        /// </summary>
        /// <param name="status">Status</param>
        public override int GetStatus(out byte[] status)
        {
            status = new Byte[1];
            return ((int)ErrorCode.UNKNOWN);
        }

        /// <summary>
        /// Specified length acquisition from input buffer
        /// </summary>
        /// <param name="length">取得情報の長さ</param>
        public override byte[] GetInputData(int length)
        {
            // Returns a zero-filled array of the requested length without reading; a negative
            // length throws OverflowException.
            return (new Byte[length]);
        }

        /// <summary>
        /// Information length acquisition from input buffer
        /// </summary>
        public override int GetInputCount()
        {
            return (0);
        }
    }
}
