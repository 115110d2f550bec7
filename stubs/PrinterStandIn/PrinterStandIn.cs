// Stand-in for the label printer (README, "Stand-ins"): speaks the printer's status protocol on TCP
// 127.0.0.1 (Status3 on one port, Status4 on one or two ports) or on the far end of a socat pty pair
// that stands in for a COM port or for the serial line of a Bluetooth printer (a line of the host's
// Bluetooth device table, see ServeBluetooth). It answers each STX..ETX frame by its mode (ACK, NAK,
// nothing, silence or a closed connection) or with a scripted reply, the ACK, NAK or reply after the
// frame's processing time as a printer answers once it has taken the frame in; ENQ with the status
// frame and CAN with ACK at once; and it records every byte it receives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TELRIVIA.Stubs
{
    public class PrinterStandIn : IDisposable
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte ENQ = 0x05;
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte CAN = 0x18;

        /// <summary>Milliseconds a frame takes in before its answer (ACK, NAK or a scripted reply)</summary>
        public const int FrameProcessingTime = 50;

        /// <summary>How a frame (and a cancel) is answered</summary>
        public enum Modes
        {
            Ack,
            Nak,
            None,
            Silent,
            Close,
        }

        private readonly List<byte> m_oReceived = new List<byte>();
        private readonly List<IDisposable> m_oResources = new List<IDisposable>();
        private readonly ManualResetEvent m_oStatusConnected = new ManualResetEvent(false);
        private TcpListener m_oCommandListener;
        private TcpListener m_oStatusListener;
        private Stream m_oStatusStream;
        private Process m_oSocat;
        private string[] m_aLinks = new string[0];

        /// <param name="bStatus4">Status4 (25-byte status) instead of Status3 (9 bytes)</param>
        public PrinterStandIn(bool bStatus4)
        {
            // index 2 is the state byte ('A': waiting, no error)
            Status = bStatus4 ? "00A0000000000000000000000" : "00A000000";
        }

        public Modes Mode { get; set; } = Modes.Ack;

        /// <summary>Status payload sent between STX and ETX on ENQ</summary>
        public string Status { get; set; }

        /// <summary>Scripted replies: frame body (between STX and ETX) → reply bytes, sent instead of the ACK</summary>
        public Dictionary<string, string> Replies { get; } = new Dictionary<string, string>();

        /// <summary>Where received bytes are logged in hex (null: not logged)</summary>
        public TextWriter Log { get; set; }

        public int CommandPort => ((IPEndPoint)m_oCommandListener.LocalEndpoint).Port;

        public int StatusPort => ((IPEndPoint)m_oStatusListener.LocalEndpoint).Port;

        /// <summary>Every byte received so far</summary>
        public byte[] Received
        {
            get { lock (m_oReceived) { return m_oReceived.ToArray(); } }
        }

        /// <summary>
        /// Listen on 127.0.0.1: commands on nCommandPort, and for Status4 on two ports the status
        /// and replies on nStatusPort (-1: one port). 0 takes a free port.
        /// </summary>
        public void ListenTcp(int nCommandPort, int nStatusPort)
        {
            m_oCommandListener = new TcpListener(IPAddress.Loopback, nCommandPort);
            m_oCommandListener.Start();
            StartThread(() =>
            {
                while (true)
                {
                    TcpClient oClient = m_oCommandListener.AcceptTcpClient();
                    Keep(oClient);
                    StartThread(() => Serve(oClient.GetStream(), oClient.GetStream(), oClient));
                }
            });

            if (nStatusPort >= 0)
            {
                m_oStatusListener = new TcpListener(IPAddress.Loopback, nStatusPort);
                m_oStatusListener.Start();
                StartThread(() =>
                {
                    while (true)
                    {
                        TcpClient oClient = m_oStatusListener.AcceptTcpClient();
                        Keep(oClient);
                        m_oStatusStream = oClient.GetStream();
                        m_oStatusConnected.Set();
                    }
                });
            }
        }

        /// <summary>
        /// Serve a serial line: a socat pty pair whose one end is linked as sPortName (e.g. "COM3"
        /// in the working directory, where Mono's SerialPort looks for it) and whose other end is
        /// the printer.
        /// </summary>
        public void ServeSerial(string sPortName)
        {
            string sPrinterEnd = Path.Combine(Path.GetTempPath(), "prn-" + Guid.NewGuid().ToString("N"));
            m_aLinks = new[] { Path.GetFullPath(sPortName), sPrinterEnd };
            m_oSocat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + m_aLinks[0] + " pty,raw,echo=0,link=" + sPrinterEnd) { UseShellExecute = false });

            Stopwatch oWatch = Stopwatch.StartNew();
            while (!(File.Exists(m_aLinks[0]) && File.Exists(sPrinterEnd)))
            {
                if (oWatch.ElapsedMilliseconds > 5000 || m_oSocat.HasExited)
                {
                    throw new IOException("socat did not create " + sPortName);
                }
                Thread.Sleep(20);
            }

            FileStream oIn = new FileStream(sPrinterEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream oOut = new FileStream(sPrinterEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Keep(oIn);
            Keep(oOut);
            StartThread(() => Serve(oIn, oOut, oOut));
        }

        /// <summary>
        /// Bluetooth stack stand-in: serve the serial-port-profile line of a device (a socat pty, as
        /// for a COM port) and add the device to the host's device table sTablePath (the file named by
        /// MLCOMPONENT_BLUETOOTH_DEVICES), one line "address=name,serial line[,PIN]".
        /// </summary>
        public void ServeBluetooth(string sTablePath, string sAddress, string sName, string sPin)
        {
            string sTty = Path.Combine(Path.GetTempPath(), "rfcomm-" + Guid.NewGuid().ToString("N"));
            ServeSerial(sTty);
            File.AppendAllText(sTablePath, sAddress + "=" + sName + "," + sTty + (string.IsNullOrEmpty(sPin) ? string.Empty : "," + sPin) + "\n");
        }

        public void Dispose()
        {
            m_oCommandListener?.Stop();
            m_oStatusListener?.Stop();
            if (m_oSocat != null && !m_oSocat.HasExited)
            {
                m_oSocat.Kill();
                m_oSocat.WaitForExit(2000);
            }
            lock (m_oResources)
            {
                foreach (IDisposable oResource in m_oResources)
                {
                    try { oResource.Dispose(); } catch (Exception) { }
                }
            }
            foreach (string sLink in m_aLinks)
            {
                try { File.Delete(sLink); } catch (Exception) { }
            }
        }

        private void Serve(Stream oIn, Stream oOut, IDisposable oConnection)
        {
            List<byte> oFrame = new List<byte>();
            bool bInFrame = false;
            byte[] aBuffer = new byte[4096];
            int nRead;

            try
            {
                while ((nRead = oIn.Read(aBuffer, 0, aBuffer.Length)) > 0)
                {
                    lock (m_oReceived)
                    {
                        for (int i = 0; i < nRead; i++)
                        {
                            m_oReceived.Add(aBuffer[i]);
                        }
                    }
                    Log?.WriteLine("received " + BitConverter.ToString(aBuffer, 0, nRead));

                    for (int i = 0; i < nRead; i++)
                    {
                        byte b = aBuffer[i];
                        if (bInFrame && b == ETX)
                        {
                            bInFrame = false;
                            if (Mode == Modes.Close)
                            {
                                return;
                            }
                            AnswerFrame(Encoding.GetEncoding(28591).GetString(oFrame.ToArray()), oOut);
                        }
                        else if (bInFrame)
                        {
                            oFrame.Add(b);
                        }
                        else if (b == STX)
                        {
                            bInFrame = true;
                            oFrame.Clear();
                        }
                        else if (b == ENQ && Mode != Modes.Silent)
                        {
                            Write(ReplyStream(oOut), (char)STX + Status + (char)ETX);
                        }
                        else if (b == CAN && Mode == Modes.Ack)
                        {
                            Write(oOut, ((char)ACK).ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the connection or the pty went away
            }
            finally
            {
                oConnection.Dispose();
            }
        }

        private void AnswerFrame(string sBody, Stream oOut)
        {
            string sReply;
            if (Mode == Modes.Silent)
            {
                return;
            }
            Thread.Sleep(FrameProcessingTime);
            if (Replies.TryGetValue(sBody, out sReply))
            {
                Write(ReplyStream(oOut), sReply);
            }
            else if (Mode == Modes.Ack || Mode == Modes.Nak)
            {
                Write(oOut, ((char)(Mode == Modes.Ack ? ACK : NAK)).ToString());
            }
        }

        /// <summary>Status and replies go on the status connection when there is one</summary>
        private Stream ReplyStream(Stream oOut)
        {
            if (m_oStatusListener == null)
            {
                return oOut;
            }
            m_oStatusConnected.WaitOne(5000);
            return m_oStatusStream;
        }

        private static void Write(Stream oStream, string sData)
        {
            byte[] aData = Encoding.GetEncoding(28591).GetBytes(sData);
            oStream.Write(aData, 0, aData.Length);
            oStream.Flush();
        }

        private void Keep(IDisposable oResource)
        {
            lock (m_oResources)
            {
                m_oResources.Add(oResource);
            }
        }

        private static void StartThread(Action oWork)
        {
            new Thread(() =>
            {
                try { oWork(); } catch (Exception) { }
            }) { IsBackground = true }.Start();
        }
    }
}
