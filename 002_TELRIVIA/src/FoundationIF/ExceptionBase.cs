using System;

namespace FoundationIF
{
    /// <summary>
    /// Base of the communication exceptions; ErrorCode holds the codes the transports return, on
    /// the scale of the Communication_* result codes.
    /// </summary>
    internal abstract class ExceptionBase : Exception
    {
        internal enum ErrorCode
        {
            NON = 0,
            INVALID_ENDCHANNEL = -2,
            INVALID_TELNOINFO = -2,
            INVALID_NOCONNECT = -4,
            NACK = -5,
            UNKNOWN = -99,
        }
    }
}
