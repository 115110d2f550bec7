/*
 * Exchanges print commands and status with a printer over a serial port. The constructors create
 * one SerialPort and record settings that Open applies before opening the port. Output writes a
 * command and can read ACK or NAK bytes back. GetStatus sends ENQ and collects the reply framed
 * between STX and ETX, and StatusCheckOutput checks that status before sending. Every exchange
 * first discards both port buffers so earlier bytes are not taken as its reply, and TimeOut bounds
 * read and write waits through the port's timeouts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using static FoundationIF.ExceptionBase;

namespace TELRIVIA.MLV5.Common.Component
{
    class CommunicationSerial : Communication
    {
        /// <summary>
        /// Created once by Initialize in each constructor and used by every member; Close disposes
        /// it.
        /// </summary>
        private SerialPort serialPort = null;
        private String portNameValue = string.Empty;
        private int baudRateValue = 0;
        private Parity parityValue = Parity.None;
        private int dataBitsValue = 0;
        private StopBits stopBitsValue = StopBits.One;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationSerial()
        {
            // Initialization
            Initialize();

            // Uses the first port the system reports; with no serial ports present the name stays
            // empty, and Open then fails.
            string[] portNames = SerialPort.GetPortNames();
            PortName = (portNames.Length > 0) ? portNames[0] : string.Empty;
            // Default line settings are 57600 baud, 8 data bits, no parity and one stop bit.
            BaudRate = 57600;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portName">Port name of serial port</param>
        /// <param name="baudRate">Baud rate of serial port</param>
        /// <param name="parity">Parity of serial port</param>
        /// <param name="dataBits">Data bits of serial port</param>
        /// <param name="stopBits">Stop bits of serial port</param>
        public CommunicationSerial(String portName, Int32 baudRate, Parity parity, Int32 dataBits, StopBits stopBits)
        {
            // Initialization
            Initialize();

            // Values are only stored here and reach the port when Open runs.
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommunicationSerial()
        {
            // Close port
            Close();
        }

        /// <summary>
        /// Port name property
        /// </summary>
        public String PortName
        {
            get { return (portNameValue); }
            set { portNameValue = value; }
        }
        
        /// <summary>
        /// Baud rate property
        /// </summary>
        public Int32 BaudRate
        {
            get { return (baudRateValue); }
            set { baudRateValue = value; }
        }

        /// <summary>
        /// Parity property
        /// </summary>
        public Parity Parity
        {
            get { return (parityValue); }
            set { parityValue = value; }
        }

        /// <summary>
        /// Data bits property
        /// </summary>
        public Int32 DataBits
        {
            get { return (dataBitsValue); }
            set { dataBitsValue = value; }
        }

        /// <summary>
        /// Stop bit property
        /// </summary>
        public StopBits StopBits
        {
            get { return (stopBitsValue); }
            set { stopBitsValue = value; }
        }

        /// <summary>
        /// Open resources
        /// </summary>
        public override void Open()
        {
            // Settings are applied only while the port is closed; property changes made while it
            // is open have no effect until it is reopened.
            if (false == serialPort.IsOpen)
            {
                try
                {
                    // set the data of serial port
                    serialPort.PortName = PortName;
                    serialPort.BaudRate = BaudRate;
                    serialPort.Parity = Parity;
                    serialPort.DataBits = DataBits;
                    serialPort.StopBits = StopBits;
                    // TimeOut is used in milliseconds for both directions, so a blocked Write or
                    // Read throws TimeoutException after that long.
                    serialPort.WriteTimeout = (int)TimeOut;
                    serialPort.ReadTimeout = (int)TimeOut;

                    // open the port
                    serialPort.Open();
                }
                catch (UnauthorizedAccessException e)
                {
                    throw (new CommunicationException(e.Message, Communication_ErrorAccess));
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // This catch must stay ahead of the ArgumentException one because
                    // ArgumentOutOfRangeException derives from it. Both map invalid settings, such
                    // as a bad baud rate or data bit count, to INVALID_TELNOINFO.
                    throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_TELNOINFO));
                }
                catch (ArgumentException e)
                {
                    throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_TELNOINFO));
                }
                catch (System.InvalidOperationException e)
                {
                    // SerialPort.Open throws InvalidOperationException when this port object is
                    // already open.
                    throw (new CommunicationException(e.Message, Communication_ErrorAlreadyOpen));
                }
                catch (System.IO.IOException e)
                {
                    // IOException covers a port that cannot be opened or configured in its current
                    // state.
                    throw (new CommunicationException(e.Message, Communication_ErrorFoundAccessPoint));
                }

                // DTR and RTS are raised only after a successful open; any exception above skips
                // them.
                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
            }
        }

        /// <summary>
        /// Close resources
        /// </summary>
        public override bool Close()
        {
            bool result = true;
            try
            {
                // Disposal in the finally runs whether or not Close threw, and its own errors are
                // ignored; the result is false only when Close threw.
                if (true == serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                result = true;
                return (result);
            }
            catch (Exception)
            {
                result = false;
                return (result);
            }
            finally
            {
               try
               {
                    serialPort.Dispose();
               }
               catch
               {
               }
            }
        }

        /// <summary>
        /// Command output
        /// </summary>
        /// <param name="byteArray">Printing command</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        /// <returns>Operation result​​</returns>
        public override int Output(Byte[] byteArray, Int32 ackCount)
        {
            int result = (int)ErrorCode.NON;
            if (false == serialPort.IsOpen)
            {
                return (Communication_ErrorOpen);
            }

            // Clearing the serial port buffer
            serialPort.DiscardOutBuffer();
            // Both buffers are emptied before writing. Unsent bytes are dropped, and stale
            // received bytes cannot be read as this command's ACK or NAK.
            serialPort.DiscardInBuffer();

            // Command output
            try
            {
                // A null array throws here and is reported as INVALID_ENDCHANNEL; a write timeout
                // gives Communication_ErrorSendTimeOut.
                serialPort.Write(byteArray, 0, byteArray.Length);
            }
            catch (TimeoutException)
            {
                return (Communication_ErrorSendTimeOut);
            }
            catch (Exception)
            {
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }

            // Result of output acknowledgement check
            if (OutputAckCheck && 0 < ackCount)
            {
                // With acknowledgement checking on, one reply is awaited per count. The inner loop
                // keeps reading while a byte is neither ACK nor NAK, so unknown bytes are skipped.
                // It stops on ACK, NAK, a read timeout or a read error, and the first NAK, timeout
                // or error ends the outer loop and is returned. For ackCount 3 and replies ACK,
                // ACK, NAK, two passes give NON and the third returns NACK. With checking off, or
                // ackCount 0 or less, NON returns without reading.
                for (int i = 0; i < ackCount; ++i)
                {
                    // Acquire result
                    do
                    {
                        result = StatusOfOutput();
                    }
                    while ((result != (int)ErrorCode.NON) && (result != (int)ErrorCode.NACK) && (result != Communication_ErrorReceiveTimeOut) && (result != Communication_ErrorReceived));

                    if ((result == (int)ErrorCode.NACK) || (result == Communication_ErrorReceiveTimeOut) || (result == Communication_ErrorReceived))
                    {
                        break;
                    }
                }
                if (result == (int)ErrorCode.NACK)
                {
                    return ((int)ErrorCode.NACK);
                }
                else if (result == Communication_ErrorReceiveTimeOut)
                {
                    return (Communication_ErrorReceiveTimeOut);
                }
                else if (result == Communication_ErrorReceived)
                {
                    return (Communication_ErrorReceived);
                }
            }
            return (result);
        }

        /// <summary>
        ///  Printing command output including status check
        /// </summary>
        /// <param name="binaryArray">Printing command</param>
        /// <param name="status">status information</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        /// <returns>Operation result​​</returns>
        public override int StatusCheckOutput(byte[] binaryArray, out byte[] status, Int32 ackCount)
        {
            int result = (int)ErrorCode.NON;
            if (false == serialPort.IsOpen)
            {
                status = new Byte[1];
                return (Communication_ErrorOpen);
            }

            // Status acquisition
            result = GetStatus(out status);
            // A failed status request is returned as is, before anything is written.
            if (result != (int)ErrorCode.NON)
            {
                return (result);
            }

            // Status check1
            result = CheckStatus(status[2]);
            // A successful GetStatus returns 9 or 25 bytes, so status[2] exists; a non-NON result
            // from CheckStatus on that byte stops the command from being sent.
            if (result != (int)ErrorCode.NON)
            {
                return (result);
            }

            // Clearing the serial port buffer
            serialPort.DiscardOutBuffer();
            serialPort.DiscardInBuffer();

            // Command output
            try
            {
                serialPort.Write(binaryArray, 0, binaryArray.Length);
            }
            catch (TimeoutException)
            {
                return (Communication_ErrorSendTimeOut);
            }
            catch (Exception)
            {
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }

            // Result of output acknowledgement check
            if (OutputAckCheck)
            {
                // Only one reply byte is read here and ackCount is not used; a byte other than ACK
                // or NAK returns Communication_ErrorOther instead of being skipped as in Output.
                result = StatusOfOutput();
            }
            return (result);
        }

        /// <summary>
        /// Status acquisition
        /// </summary>
        /// <param name="status">status information</param>
        /// <returns>Operation result​​</returns>
        public override int GetStatus(out byte[] status)
        {
            if (false == serialPort.IsOpen)
            {
                status = new Byte[1];
                return (Communication_ErrorOpen);
            }

            // Clearing the serial port buffer
            serialPort.DiscardOutBuffer();
            serialPort.DiscardInBuffer();

            // Command output
            byte[] statusRequestData = new Byte[1];
            // ENQ is the one-byte status request; StatusOfGetStatus then reads and validates the
            // reply.
            statusRequestData[0] = ENQ;
            try
            {
                serialPort.Write(statusRequestData, 0, statusRequestData.Length);
            }
            catch (TimeoutException)
            {
                status = new Byte[1];
                return (Communication_ErrorSendTimeOut);
            }
            catch (Exception)
            {
                status = new Byte[1];
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }

            return (StatusOfGetStatus(out status));
        }


        /// <summary>
        /// Specified length acquisition from input buffer
        /// </summary>
        /// <param name="length">取得情報の長さ</param>
        public override byte[] GetInputData(int length)
        {
            byte[] inputCommands;

            // Never blocks on an empty buffer. Otherwise it returns the smaller of length and the
            // buffered count, with length 0 meaning everything buffered. With 10 bytes waiting,
            // length 4 returns 4, length 20 returns 10 and length 0 returns 10.
            if (0 == serialPort.BytesToRead)
            {
                inputCommands = new Byte[0];
                return (inputCommands);
            }
            else if (serialPort.BytesToRead < length)
            {
                inputCommands = new Byte[serialPort.BytesToRead];
                serialPort.Read(inputCommands, 0, inputCommands.Length);
            }
            else
            {
                if (0 == length)
                {
                    inputCommands = new Byte[serialPort.BytesToRead];
                }
                else
                {
                    inputCommands = new Byte[length];
                }
                serialPort.Read(inputCommands, 0, inputCommands.Length);
            }
            return (inputCommands);
        }

        /// <summary>
        /// Information length acquisition from input buffer
        /// </summary>
        public override int GetInputCount()
        {
            // Counts bytes received and buffered but not yet read.
            return (serialPort.BytesToRead);
        }

        /// <summary>
        /// Initialization
        /// </summary>
        private void Initialize()
        {
            // Called first by both constructors, so serialPort is never null afterwards.
            serialPort = new SerialPort();
        }

        /// <summary>
        /// Acquisition of output acknowledgement
        /// </summary>
        private int StatusOfOutput()
        {
            byte[] readData;
            int result = (int)ErrorCode.NON;

            try
            {
                readData = new Byte[1];
                // Reads a single reply byte, blocking up to ReadTimeout; ACK maps to NON, NAK to
                // NACK and anything else to Communication_ErrorOther.
                serialPort.Read(readData, 0, readData.Length);
            }
            catch (TimeoutException)
            {
                return (Communication_ErrorReceiveTimeOut);
            }
            catch (Exception)
            {
                // Any other read failure, such as a port closed meanwhile, maps to
                // Communication_ErrorReceived.
                return (Communication_ErrorReceived);
            }

            if (ACK == readData[0])
            {
                result = (int)ErrorCode.NON;
            }
            else if (NAK == readData[0])
            {
                result = (int)ErrorCode.NACK;
            }
            else
            {
                result = (Communication_ErrorOther);
            }
            return (result);
        }

        /// <summary>
        /// Acquisition of GetStatus
        /// </summary>
        private int StatusOfGetStatus(out byte[] status)
        {
            int result = (int)ErrorCode.NON;
            // The expected frame body is 9 bytes for Status3 and 25 otherwise. The array is sized
            // first, so a failed read still hands back an array of that size filled with zeros.
            if (Communication.Protocols.Status3 == Protocol)
            {
                status = new Byte[9];
            }
            else
            {
                status = new Byte[25];
            }

            bool blnReadStxStart = false;
            bool blnReadEtxEnd = false;
            List<Byte> statusList = new List<Byte>();

            // Loop whilst receiving the status
            do
            {
                byte[] readData;
                try
                {
                    // Number of bytes received is 0
                    if (0 == serialPort.BytesToRead)
                    {
                        // With nothing buffered, a one-byte read blocks until data arrives or
                        // ReadTimeout ends the wait; otherwise everything buffered is taken at
                        // once.
                        readData = new Byte[1];
                        serialPort.Read(readData, 0, readData.Length);
                    }
                    else
                    {
                        readData = new byte[serialPort.BytesToRead];
                        serialPort.Read(readData, 0, readData.Length);
                    }
                }
                catch (TimeoutException)
                {
                    return (Communication_ErrorReceiveTimeOut);
                }
                catch (Exception)
                {
                    return (Communication_ErrorReceived);
                }

                // Check order matters: the ETX test runs before collecting and the STX test after,
                // so neither delimiter is stored. Bytes before the first STX and after ETX in the
                // same chunk are dropped, and a later STX inside the frame is kept as data. For
                // example x, STX, a, b, c, ETX gives the list a, b, c, and reading continues until
                // both STX and ETX have been seen.
                for (int i = 0; i < readData.Length; i++)
                {
                    // Detection of ETX
                    if (blnReadStxStart && (ETX == readData[i]))
                    {
                        blnReadEtxEnd = true;
                    }

                    // Collection of the data between STX and ETX
                    if (!blnReadEtxEnd && blnReadStxStart)
                    {
                        statusList.Add(readData[i]);
                    }

                    // Detection of STX
                    if (STX == readData[i])
                    {
                        blnReadStxStart = true;
                    }
                }
            }
            while (!blnReadStxStart || !blnReadEtxEnd);

            // Output result check
            if ((Communication.Protocols.Status4 == Protocol) && (25 == statusList.Count))
            {
                // The body length must match the protocol exactly: 25 bytes for Status4 or 9 for
                // Status3. Any other length or protocol gives Communication_ErrorReceived with the
                // zero-filled array.
                statusList.CopyTo(status);
            }
            else if ((Communication.Protocols.Status3 == Protocol) && (9 == statusList.Count))
            {
                statusList.CopyTo(status);
            }
            else
            {
                result = (Communication_ErrorReceived);
            }
            return (result);
        }

        /// <summary>
        /// Polls until at least receiveDataByte bytes are buffered. The first pass does not sleep;
        /// later passes sleep 100 ms and compare the accumulated stopwatch time, sleeps included,
        /// with TimeOut. With TimeOut 1000, the timeout is reported on the first check after more
        /// than one second.
        /// </summary>
        private int CheckTimeOut(int receiveDataByte)
        {
            // Initializing the Stopwatch. Generating the status response
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // First detection of time out
            bool firstTime = true;

            // Waiting for the arrival of the response data
            while (serialPort.BytesToRead < receiveDataByte)
            {
                if (false == firstTime)
                {
                    Thread.Sleep(100);
                    stopwatch.Stop();

                    // Timeout check
                    if (stopwatch.ElapsedMilliseconds > TimeOut)
                    {
                        return (Communication_ErrorReceiveTimeOut);
                    }
                    stopwatch.Start();
                }
                else
                {
                    firstTime = false;
                }
            }
            return ((int)ErrorCode.NON);
        }
    }
}
