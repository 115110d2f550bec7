/*
 * Exchanges print commands and status with a printer over TCP. Open always connects an output
 * connection to OutputPort, and for Status4 without the one-port flag also connects an input
 * connection to InputPort. Each connect runs asynchronously, and Open waits at most TimeOut for
 * its callback's event. Commands and ENQ status requests always go out on the output connection,
 * after the receive buffer is drained and the peer is checked for having closed. ACK or NAK
 * replies are read from the output connection. The STX to ETX status frame and raw input come from
 * the output connection for Status3 and one-port Status4, and from the input connection otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using static FoundationIF.ExceptionBase;

namespace TELRIVIA.MLV5.Common.Component
{
    class CommunicationTcpIp : Communication
    {
        /// <summary>
        /// Signalled by the connect callbacks in their finally blocks; Open waits on them with
        /// TimeOut as the limit.
        /// </summary>
        private ManualResetEvent outputManualResetEvent;
        private ManualResetEvent inputManualResetEvent;
        /// <summary>
        /// Both clients exist from construction, so Open and Close can call Close on them before
        /// any connection is made.
        /// </summary>
        private TcpClient outputTcpClient = null;
        private TcpClient inputTcpClient = null;
        private NetworkStream outputNetworkStream = null;
        private NetworkStream inputNetworkStream = null;
        private String ipAddressValue = string.Empty;
        private int outputPortValue = 0;
        private int inputPortValue = 0;
        /// <summary>
        /// True only when the two-argument constructor got a port other than 1024; Status4 then
        /// uses that single connection for commands and status instead of a second input
        /// connection.
        /// </summary>
        private bool isOnePortNotDefaultValue = false;

        /// <summary>
        /// Constructor (IP address specification)
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        public CommunicationTcpIp(String ipAddress)
        {
            Initialize();

            IpAddress = ipAddress;
            // Defaults are port 1024 for commands and 1025 for the input connection.
            OutputPort = 1024;
            InputPort = 1025;
            isOnePortNotDefaultValue = false;
        }

        /// <summary>
        /// Constructor (IP address + port number specification)
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">the Port number</param>
        public CommunicationTcpIp(String ipAddress, int port)
        {
            Initialize();

            IpAddress = ipAddress;
            OutputPort = port;
            InputPort = 1025;
            // Port 1024 keeps the flag false, so Status4 still opens the duplex pair 1024 and
            // 1025; any other port makes it true, and InputPort is never connected.
            isOnePortNotDefaultValue = (port == 1024) ? false : true;
        }

        /// <summary>
        /// Constructor (TCP/IPに必要な情報の指定)
        /// </summary>
        /// <param name="ipAddress">IP Address</param>
        /// <param name="outputPort">the Output port number</param>
        /// <param name="inputPort">the Input port number</param>
        public CommunicationTcpIp(String ipAddress, int outputPort, int inputPort)
        {
            Initialize();

            IpAddress = ipAddress;
            OutputPort = outputPort;
            InputPort = inputPort;
            // The flag stays false here, so Status4 always uses two connections on the given
            // ports.
            isOnePortNotDefaultValue = false;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CommunicationTcpIp()
        {
            // Close the resource
            Close();
        }


        /// <summary>
        /// IP Address property
        /// </summary>
        public String IpAddress
        {
            get { return (ipAddressValue); }
            set { ipAddressValue = value; }
        }

        /// <summary>
        /// Output Port property 
        /// </summary>
        public int OutputPort
        {
            get { return (outputPortValue); }
            set { outputPortValue = value; }
        }

        /// <summary>
        /// Input port property
        /// </summary>
        public int InputPort
        {
            get { return (inputPortValue); }
            set { inputPortValue = value; }
        }

        /// <summary>
        /// Duplex Status4 JP
        /// </summary>
        public bool IsOnePortNotDefaultValue
        {
            // Read-only and fixed by the constructor, so the connection layout cannot change after
            // construction.
            get { return (isOnePortNotDefaultValue); }
        }

        /// <summary>
        /// Connect from the acquisition of resources
        /// </summary>
        public override void Open()
        {
            try
            {
                // Initialize
                outputManualResetEvent = new ManualResetEvent(false);
                outputManualResetEvent.Reset();

                // The placeholder clients of Initialize own sockets, so they are closed before
                // being replaced (the input one is only replaced for duplex Status4).
                outputTcpClient.Close();
                inputTcpClient.Close();
                outputTcpClient = new TcpClient();
                outputTcpClient.SendTimeout   = (int)TimeOut;
                outputTcpClient.ReceiveTimeout = (int)TimeOut;
                // BeginConnect returns at once. OutputConnectCallback completes the connect and
                // sets the event, and WaitOne bounds the wait by TimeOut milliseconds.
                outputTcpClient.BeginConnect(IpAddress, OutputPort, new AsyncCallback(OutputConnectCallback), outputTcpClient);

                if (!outputManualResetEvent.WaitOne((Int32)TimeOut))
                {
                    // 10060 is the Winsock timed-out code. Throwing it sends control to the
                    // SocketException handler, which closes everything and reports
                    // INVALID_NOCONNECT.
                    throw (new SocketException(10060));
                }
                // The callback has set the event, its last use of it, so it is released here; after
                // a timeout it stays, as the callback may still set it.
                outputManualResetEvent.Close();

                // The callback swallows connect errors, so a refused or failed connect surfaces
                // here: GetStream throws InvalidOperationException on an unconnected client, which
                // maps to INVALID_NOCONNECT.
                outputNetworkStream = outputTcpClient.GetStream();

                // For Duplex Status4 JP
                if ((Protocol == Protocols.Status4) && (false == IsOnePortNotDefaultValue))
                {
                    // Initialize
                    inputManualResetEvent = new ManualResetEvent(false);
                    inputManualResetEvent.Reset();

                    // The input connection repeats the same connect-and-wait pattern against
                    // InputPort with its own event and callback.
                    inputTcpClient = new TcpClient();
                    inputTcpClient.SendTimeout    = (int)TimeOut;
                    inputTcpClient.ReceiveTimeout = (int)TimeOut;
                    inputTcpClient.BeginConnect(IpAddress, InputPort, new AsyncCallback(InputConnectCallback), inputTcpClient);

                    if (!inputManualResetEvent.WaitOne((Int32)TimeOut))
                    {
                        throw (new SocketException(10060));
                    }
                    inputManualResetEvent.Close();

                    inputNetworkStream = inputTcpClient.GetStream();
                }
            }
            catch (SocketException e)
            {
                Close();

                throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_NOCONNECT));
            }
            catch (ArgumentException e)
            {
                // ArgumentException and its subclasses, such as a null address or an out-of-range
                // port, give INVALID_TELNOINFO. Every other handler uses INVALID_NOCONNECT, and
                // each calls Close first so no half-open connection remains.
                Close();

                throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_TELNOINFO));
            }
            catch (IOException e)
            {
                Close();

                throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_NOCONNECT));
            }
            catch (System.InvalidOperationException e)
            {
                Close();

                throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_NOCONNECT));
            }
            catch (Exception e)
            {
                Close();

                throw (new CommunicationException(e.Message, (int)ErrorCode.INVALID_NOCONNECT));
            }
        }

        /// <summary>
        /// Close resources
        /// </summary>
        public override bool Close()
        {
            bool result = true;
            bool resultWriteStream = true;
            bool resultInputTcpClient = true;
            bool resultReadStream = true;

            try
            {
                // Before the first successful Open the stream is null, so this throws and Close
                // returns false. Each step has its own try, so the later steps still run.
                outputNetworkStream.Close();
                resultWriteStream = true;
            }
            catch (Exception)
            {
                resultWriteStream = false;
            }
            finally
            {
                try
                {
                    outputNetworkStream.Dispose();
                }
                catch
                {
                }
            }

            try
            {
                outputTcpClient.Close();
            }
            catch (Exception)
            {
                result = false;
            }

            // For Duplex Status4 JP
            if ((Protocol == Protocols.Status4) && (false == IsOnePortNotDefaultValue))
            {
                // Mirrors the condition in Open. If Protocol changes between Open and Close, the
                // input side is handled differently from how it was opened.
                try
                {
                    inputNetworkStream.Close();
                    resultReadStream = true;
                }
                catch (Exception)
                {
                    resultReadStream = false;
                }
                finally
                {
                    try
                    {
                        inputNetworkStream.Dispose();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    inputTcpClient.Close();
                }
                catch (Exception)
                {
                    resultInputTcpClient = false;
                }
            }
            // True only when every close step succeeded.
            return (result && resultWriteStream && resultInputTcpClient && resultReadStream);
        }

        /// <summary>
        /// Command output
        /// </summary>
        /// <param name="byteArray">Printing command</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        public override int Output(Byte[] byteArray, int ackCount)
        {
            int result = (int)ErrorCode.NON;

            // Clearing the buffer
            ReceiveBufferClear();

            try
            {
                // Poll with a 1 microsecond wait reports readable both when data is waiting and
                // when the peer has closed. Readable with nothing available therefore means a
                // closed connection, reported as INVALID_ENDCHANNEL without writing.
                Socket s = outputTcpClient.Client;

                // Connection state check
                if ((s.Poll(1, SelectMode.SelectRead)) && (s.Available == 0))
                {
                    return ((int)ErrorCode.INVALID_ENDCHANNEL);
                }
                outputNetworkStream.Write(byteArray, 0, byteArray.Length);
            }
            catch (IOException ex)
            {
                // A send timeout arrives as an IOException wrapping SocketException 10060 (WouldBlock
                // 10035 under Mono) and is reported as -20; other socket failures give INVALID_ENDCHANNEL.
                System.Net.Sockets.SocketException ex2 = ex.InnerException as System.Net.Sockets.SocketException;
                if (ex2 != null)
                {
                    if ((ex2.ErrorCode == 10060) || (ex2.SocketErrorCode == SocketError.WouldBlock))
                    {
                        return (Communication_ErrorSendTimeOut);
                    }
                    else
                    {
                        return ((int)ErrorCode.INVALID_ENDCHANNEL);
                    }
                }
                else
                {
                    return ((int)ErrorCode.INVALID_ENDCHANNEL);
                }
            }
            catch (Exception)
            {
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }

            // Result of output acknowledgement check
            if (OutputAckCheck && 0 < ackCount)
            {
                // Same acknowledgement loop as the serial version: unknown bytes are skipped, and
                // the first NAK, timeout or read error ends it. With checking off, or ackCount 0
                // or less, NON is returned without reading. A closed connection reads zero bytes,
                // which StatusOfOutput turns into Communication_ErrorReceived, so the loop ends.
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
        /// Printing command output including status check
        /// </summary>
        /// <param name="byteArray">Printing command</param>
        /// <param name="status">ステータス情報</param>
        /// <param name="ackCount">ACK/NACK acquisition frequency</param>
        public override int StatusCheckOutput(byte[] byteArray, out byte[] status, int ackCount)
        {
            int result = (int)ErrorCode.NON;

            // Status acquisition
            result = GetStatus(out status);
            // GetStatus does the connection check and the ENQ exchange; a failure there returns
            // before anything is written.
            if (result != (int)ErrorCode.NON)
            {
                return (result);
            }

            // Status check
            result = CheckStatus(status[2]);
            // Success from GetStatus means 9 or 25 bytes, so status[2] exists; CheckStatus
            // rejecting that byte stops the command from being sent.
            if (result != (int)ErrorCode.NON)
            {
                return (result);
            }

            // Clearing the buffer
            ReceiveBufferClear();

            // Command output
            try
            {
                Socket s = outputTcpClient.Client;

                // Connection state check
                if ((s.Poll(1, SelectMode.SelectRead)) && (s.Available == 0))
                {
                    return ((int)ErrorCode.INVALID_ENDCHANNEL);
                }
                outputNetworkStream.Write(byteArray, 0, byteArray.Length);
            }
            catch (Exception)
            {
                // Unlike Output, every write failure here, send timeouts included, gives
                // INVALID_ENDCHANNEL.
                return ((int)ErrorCode.INVALID_ENDCHANNEL);
            }

            // Result of output acknowledgement check
            if (OutputAckCheck)
            {
                // Reads just one reply byte and ignores ackCount.
                result = StatusOfOutput();
            }
            return (result);
        }

        /// <summary>
        /// Status acquisition
        /// </summary>
        /// <param name="status">Status information</param>
        public override int GetStatus(out byte[] status)
        {
            // Status request
            byte[] statusRequestData = new Byte[1];
            // ENQ always goes out on the output connection; StatusOfGetStatus then reads the reply
            // from the connection the protocol selects.
            statusRequestData[0] = ENQ;

            // Clearing the buffer
            ReceiveBufferClear();

            // Command output
            try
            {
                Socket s = outputTcpClient.Client;

                // Connection state check
                if ((s.Poll(1, SelectMode.SelectRead)) && (s.Available == 0))
                {
                    status = new Byte[1];
                    return ((int)ErrorCode.INVALID_ENDCHANNEL);
                }
                outputNetworkStream.Write(statusRequestData, 0, statusRequestData.Length);
            }
            catch (IOException ex)
            {
                System.Net.Sockets.SocketException ex2 = ex.InnerException as System.Net.Sockets.SocketException;
                if (ex2 != null)
                {
                    if ((ex2.ErrorCode == 10060) || (ex2.SocketErrorCode == SocketError.WouldBlock))
                    {
                        status = new Byte[1];

                        return (Communication_ErrorSendTimeOut);
                    }
                    else
                    {
                        status = new Byte[1];

                        return ((int)ErrorCode.INVALID_ENDCHANNEL);
                    }
                }
                else
                {
                    status = new Byte[1];

                    return ((int)ErrorCode.INVALID_ENDCHANNEL);
                }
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
            // Same sizing as the serial version: an empty buffer returns at once, otherwise the
            // result is the smaller of length and the available count, with length 0 meaning all
            // available. With 10 bytes waiting, length 4 gives 4 and length 20 gives 10. The
            // source stream follows the same condition as GetInputCount.
            int inputCount = GetInputCount();

            if (0 == inputCount)
            {
                inputCommands = new Byte[0];
                return (inputCommands);
            }
            else if (inputCount < length)
            {
                inputCommands = new Byte[inputCount];
                // Duplex Status4 JP
                if ((Protocol == Protocols.Status3) || ((Protocol == Protocols.Status4) && IsOnePortNotDefaultValue))
                {
                    outputNetworkStream.Read(inputCommands, 0, inputCommands.Length);
                }
                else
                {
                    inputNetworkStream.Read(inputCommands, 0, inputCommands.Length);
                }
            }
            else
            {
                if (0 == length)
                {
                    inputCommands = new Byte[inputCount];
                }
                else
                {
                    inputCommands = new Byte[length];
                }
                // Duplex Status4 JP
                if ((Protocol == Protocols.Status3) || ((Protocol == Protocols.Status4) && IsOnePortNotDefaultValue))
                {
                    outputNetworkStream.Read(inputCommands, 0, inputCommands.Length);
                }
                else
                {
                    inputNetworkStream.Read(inputCommands, 0, inputCommands.Length);
                }
            }
            return (inputCommands);
        }

        /// <summary>
        /// Information length acquisition from input buffer
        /// </summary>
        public override int GetInputCount()
        {
            // Duplex Status4 JP
            if ((Protocol == Protocols.Status3) || ((Protocol == Protocols.Status4) && IsOnePortNotDefaultValue))
            {
                // Available is the count received and not yet read on that socket; duplex Status4
                // and any other protocol value use the input client.
                return (outputTcpClient.Available);
            }
            else
            {
                return (inputTcpClient.Available);
            }
        }

        /// <summary>
        /// Initialization
        /// </summary>
        private void Initialize()
        {
            // Creates unconnected clients so the fields are never null; Open closes and replaces
            // them.
            outputTcpClient = new TcpClient();
            inputTcpClient = new TcpClient();
        }

        ////////////////////////////
        // Output TCP/IP operation    //
        ////////////////////////////
        /// <summary>
        /// Output TCP/IP connection
        /// </summary>
        private void OutputConnectCallback(IAsyncResult iaSyncResult)
        {
            try
            {
                TcpClient tcpClient = (TcpClient)iaSyncResult.AsyncState;
                // EndConnect is skipped when the client has no socket left. Its errors are
                // swallowed, and the finally always sets the event, so a failed connect ends
                // Open's wait early and is detected afterwards by GetStream.
                if (tcpClient.Client != null)
                {
                    tcpClient.EndConnect(iaSyncResult);
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                outputManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Input TCP/IP connection
        /// </summary>
        private void InputConnectCallback(IAsyncResult iaSyncResult)
        {
            try
            {
                TcpClient tcpClient = (TcpClient)iaSyncResult.AsyncState;
                // Same as the output callback, for the input connection's event.
                if (tcpClient.Client != null)
                {
                    tcpClient.EndConnect(iaSyncResult);
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                inputManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Acquisition of output acknowledgement
        /// </summary>
        private int StatusOfOutput()
        {
            byte[] readData;
            int result = (int)ErrorCode.NON;
            int readSize;

            try
            {
                readData = new Byte[1];
                // The ACK or NAK byte is always read from the output connection, even in duplex
                // mode, blocking up to ReceiveTimeout.
                readSize = outputNetworkStream.Read(readData, 0, readData.Length);
            }
            catch (IOException ex)
            {
                System.Net.Sockets.SocketException ex2 = ex.InnerException as System.Net.Sockets.SocketException;
                if (ex2 != null)
                {
                    if ((ex2.ErrorCode == 10060) || (ex2.SocketErrorCode == SocketError.WouldBlock))
                    {
                        return (Communication_ErrorReceiveTimeOut);
                    }
                    else
                    {
                        return (Communication_ErrorReceived);
                    }
                }
                else
                {
                    return (Communication_ErrorReceived);
                }
            }
            catch (Exception)
            {
                return (Communication_ErrorReceived);
            }

            // Zero bytes read means the peer closed the connection, reported as
            // Communication_ErrorReceived.
            if (0 == readSize)
            {
                result = (Communication_ErrorReceived);
            }
            else if (ACK == readData[0])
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
        /// <param name="status">Send status information</param>
        private int StatusOfGetStatus(out byte[] status)
        {
            int result = (int)ErrorCode.NON;
            NetworkStream networkStream;
            TcpClient tcpClient;

            // Status3 and one-port Status4 read the reply on the output connection; duplex Status4
            // and any other protocol value read the input connection. The array is sized before
            // reading, 9 bytes for Status3 and 25 otherwise, so failures still return it
            // zero-filled.
            if (Protocol == Protocols.Status3)
            {
                networkStream = outputNetworkStream;
                tcpClient = outputTcpClient;
                status = new Byte[9];
            }
            // Duplex Status4 JP
            else if ((Protocol == Protocols.Status4) && IsOnePortNotDefaultValue)
            {
                networkStream = outputNetworkStream;
                tcpClient = outputTcpClient;
                status = new Byte[25];
            }
            else
            {
                networkStream = inputNetworkStream;
                tcpClient = inputTcpClient;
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
                    int readSize;

                    // Number of bytes received is 0
                    if (0 == tcpClient.Available)
                    {
                        // With nothing available, a one-byte read blocks up to ReceiveTimeout;
                        // otherwise everything available is read at once.
                        readData = new Byte[1];
                        readSize = networkStream.Read(readData, 0, readData.Length);
                    }
                    else
                    {
                        readData = new byte[tcpClient.Available];
                        readSize = networkStream.Read(readData, 0, readData.Length);
                    }

                    // A zero-byte read means the connection closed; returning here keeps the loop
                    // from spinning on a dead socket.
                    if (0 == readSize)
                    {
                        return (Communication_ErrorReceived);
                    }
                }
                catch (IOException ex)
                {
                    System.Net.Sockets.SocketException ex2 = ex.InnerException as System.Net.Sockets.SocketException;
                    if (ex2 != null)
                    {
                        if ((ex2.ErrorCode == 10060) || (ex2.SocketErrorCode == SocketError.WouldBlock))
                        {
                            return (Communication_ErrorReceiveTimeOut);
                        }
                        else
                        {
                            return (Communication_ErrorReceived);
                        }
                    }
                    else
                    {
                        return (Communication_ErrorReceived);
                    }
                }
                catch (Exception)
                {
                    return (Communication_ErrorReceived);
                }

                // Same frame scan as the serial version: neither delimiter is stored, bytes
                // outside STX and ETX are dropped, and reading continues until both are seen. For
                // example x, STX, a, b, ETX yields a, b.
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
            if ((Protocols.Status4 == Protocol) && (25 == statusList.Count))
            {
                // The body must be exactly 25 bytes for Status4 or 9 for Status3; anything else,
                // including another protocol value, gives Communication_ErrorReceived.
                statusList.CopyTo(status);
            }
            else if ((Protocols.Status3 == Protocol) && (9 == statusList.Count))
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
        /// Clearing the buffer
        /// </summary>
        private void ReceiveBufferClear()
        {
            // Drains only what has already arrived, with one Read, so later arrivals are not
            // cleared. It reads the input connection in duplex Status4 and the output connection
            // otherwise, and swallows every exception, such as null streams before Open.
            try
            {
                byte[] readData;
                // Duplex Status4 JP
                if ((Protocol == Protocols.Status4) && !IsOnePortNotDefaultValue)
                {
                    if (0 != inputTcpClient.Available)
                    {
                        readData = new Byte[inputTcpClient.Available];
                        inputNetworkStream.Read(readData, 0, readData.Length);
                    }
                }
                else
                {
                    if (0 != outputTcpClient.Available)
                    {
                        readData = new Byte[outputTcpClient.Available];
                        outputNetworkStream.Read(readData, 0, readData.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same polling wait as the serial version, on the input client in duplex Status4 and the
        /// output client otherwise. The first pass does not sleep; after that it sleeps 100 ms per
        /// pass until enough bytes are available or the accumulated time exceeds TimeOut.
        /// </summary>
        private int CheckTimeOut(int receiveDataByte)
        {
            // Initializing the Stopwatch. Generating the status response
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Duplex Status4 JP
            TcpClient tcpClient = new TcpClient();
            if ((Protocol == Protocols.Status4) && !IsOnePortNotDefaultValue)
            {
                tcpClient = inputTcpClient;
            }
            else
            {
                tcpClient = outputTcpClient;
            }

            // First detection of time out
            bool firstTime = true;

            // Waiting for the arrival of the response data
            while (tcpClient.Available < receiveDataByte)
            {
                if (false == firstTime)
                {
                    Thread.Sleep(100);
                    stopwatch.Stop();

                    // Check Time Out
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
