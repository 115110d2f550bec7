/*
 * Drives the transport classes directly, without MLComponent: CommunicationTcpIp against a
 * PrinterStandIn listening on loopback, CommunicationSerial through a named serial port that
 * PrinterStandIn serves, and CommunicationFile on a temp file. Each test opens the transport,
 * sends Frame with Output or asks for status with GetStatus, and closes it. Only then does it
 * compare the bytes recorded in the printer's Received. Results are compared with the
 * Communication constants, not literal numbers.
 */
using System;
using System.IO.Ports;
using System.Text;
using TELRIVIA.MLV5.Common.Component;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    public class CommunicationTests
    {
        // FormoverlayClear frame
        private static readonly byte[] Frame = { 0x02, 0x1B, 0x41, 0x1B, 0x2A, 0x26, 0x1B, 0x5A, 0x03 };

        /// <summary>
        /// Each printer mode maps to one Output result. An ACK gives success, a NAK gives
        /// ErrorReceivedNak, no answer within the 1000 TimeOut gives ErrorReceiveTimeOut, and a
        /// closed connection gives ErrorReceived. In every case the printer has still recorded the
        /// whole Frame.
        /// </summary>
        [Theory]
        [InlineData(PrinterStandIn.Modes.Ack, Communication.Communication_Success)]
        [InlineData(PrinterStandIn.Modes.Nak, Communication.Communication_ErrorReceivedNak)]
        [InlineData(PrinterStandIn.Modes.Silent, Communication.Communication_ErrorReceiveTimeOut)]
        [InlineData(PrinterStandIn.Modes.Close, Communication.Communication_ErrorReceived)]
        public void TcpStatus3_Output_GivesThePrintersAnswer(PrinterStandIn.Modes eMode, int nExpected)
        {
            using (var oPrinter = new PrinterStandIn(false) { Mode = eMode })
            {
                // Port 0 leaves the command port's number to the listener, so CommandPort is read
                // back to build the client.
                oPrinter.ListenTcp(0, -1);
                var oTcp = new CommunicationTcpIp("127.0.0.1", oPrinter.CommandPort) { TimeOut = 1000 };
                oTcp.Open();

                Assert.Equal(nExpected, oTcp.Output(Frame, 1));
                oTcp.Close();
                Assert.Equal(Frame, oPrinter.Received);
            }
        }

        [Fact]
        public void TcpStatus3_GetStatus_ReadsTheNineByteFrame()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ListenTcp(0, -1);
                var oTcp = new CommunicationTcpIp("127.0.0.1", oPrinter.CommandPort) { TimeOut = 3000 };
                oTcp.Open();

                // GetStatus sends a single ENQ byte, which is all that Received holds afterwards,
                // and hands back the nine-character reply as bytes.
                Assert.Equal(Communication.Communication_Success, oTcp.GetStatus(out byte[] aStatus));
                oTcp.Close();
                Assert.Equal("00A000000", Encoding.ASCII.GetString(aStatus));
                Assert.Equal(new byte[] { PrinterStandIn.ENQ }, oPrinter.Received);
            }
        }

        [Fact]
        public void TcpStatus4_TwoPorts_CommandsOnTheFirstAndStatusOnTheSecond()
        {
            // This printer has a status port and answers nothing to commands (Mode None).
            // OutputAckCheck is therefore off, so Output succeeds without waiting for a reply.
            // Status sets the 25-character reply.
            using (var oPrinter = new PrinterStandIn(true) { Mode = PrinterStandIn.Modes.None, Status = "00A0000000000000000000025" })
            {
                oPrinter.ListenTcp(0, 0);
                var oTcp = new CommunicationTcpIp("127.0.0.1", oPrinter.CommandPort, oPrinter.StatusPort)
                {
                    Protocol = Communication.Protocols.Status4,
                    TimeOut = 3000,
                    OutputAckCheck = false,
                };
                oTcp.Open();

                Assert.Equal(Communication.Communication_Success, oTcp.Output(Frame, 1));
                Assert.Equal(Communication.Communication_Success, oTcp.GetStatus(out byte[] aStatus));
                oTcp.Close();
                Assert.Equal("00A0000000000000000000025", Encoding.ASCII.GetString(aStatus));
                // Received holds what came in on both ports, in call order: Frame from Output,
                // then the ENQ from GetStatus.
                Assert.Equal(new byte[] { 0x02, 0x1B, 0x41, 0x1B, 0x2A, 0x26, 0x1B, 0x5A, 0x03, PrinterStandIn.ENQ }, oPrinter.Received);
            }
        }

        [Fact]
        public void Serial_OutputAndStatusThroughThePty()
        {
            // needs the pty shim preloaded (README, "Stand-ins")
            string sPortName = "COM" + new Random().Next(100, 32767);
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ServeSerial(sPortName);
                var oSerial = new CommunicationSerial(sPortName, 9600, Parity.None, 8, StopBits.One) { TimeOut = 3000 };
                oSerial.Open();

                Assert.Equal(Communication.Communication_Success, oSerial.Output(Frame, 1));
                Assert.Equal(Communication.Communication_Success, oSerial.GetStatus(out byte[] aStatus));
                oSerial.Close();
                Assert.Equal("00A000000", Encoding.ASCII.GetString(aStatus));
            }
        }

        [Fact]
        public void File_Mode0OverwritesAndMode1Appends()
        {
            string sPath = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(sPath, new byte[] { 0x41, 0x42 });

            // Trace: the file starts with two bytes. Mode 0 replaces them with 0x43, and mode 1
            // then adds 0x44 after it, leaving exactly {0x43, 0x44}.
            for (int nMode = 0; nMode <= 1; nMode++)
            {
                var oFile = new CommunicationFile(sPath, (CommunicationFile.WritingModes)nMode);
                oFile.Open();
                Assert.Equal(Communication.Communication_Success, oFile.Output(new byte[] { (byte)(0x43 + nMode) }, 1));
                oFile.Close();
            }

            Assert.Equal(new byte[] { 0x43, 0x44 }, System.IO.File.ReadAllBytes(sPath));
            System.IO.File.Delete(sPath);
        }
    }
}
