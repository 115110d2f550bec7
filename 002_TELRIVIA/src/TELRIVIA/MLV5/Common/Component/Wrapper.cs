/*
 * Result codes and protocol control bytes for USB communication, kept as small internal enums so
 * callers can compare results and build frames by name instead of raw numbers.
 */
namespace TELRIVIA.MLV5.Common.Component
{
    /// <summary>
    /// USB 通信の結果コードと制御コード (結果コードは Communication_* と同じ値)
    /// </summary>
    internal static class Wrapper
    {
        internal enum ErrorCode
        {
            Success = 0,
            /// <summary>
            /// FilePointer and OpenPort share -1, so a -1 result cannot be told apart by casting it
            /// back to ErrorCode.
            /// </summary>
            FilePointer = -1,
            OpenPort = -1,
            OtherSendRecvError = -2,
            ReceiveError = -3,
            Timeout = -4,
            PrinterNack = -5,
            PrinterRecvErr = -17,
            PrinterRecvFail = -18,
            ProtocolSetting = -19,
        }

        /// <summary>
        /// The enum is byte-backed so that members cast straight into a frame byte as the ASCII
        /// STX, ETX, ENQ, ACK and NAK controls.
        /// </summary>
        internal enum ControlCode : byte
        {
            Stx = 0x02,
            Etx = 0x03,
            Enq = 0x05,
            Ack = 0x06,
            Nak = 0x15,
        }
    }
}
