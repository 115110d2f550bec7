/*
 * An exception that carries an integer error code beside its message, which the communication
 * classes set when they wrap lower-level failures in Open. The constructors without a code
 * argument set the code to ErrorCode.NON, and the settable property can change it later.
 */
using System;

namespace TELRIVIA.MLV5.Common.Component
{
    class CommunicationException : Exception
    {
        private Int32 errorCodeValue = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationException()
        {
            ErrorCode = (Int32)FoundationIF.ExceptionBase.ErrorCode.NON;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">説明</param>
        public CommunicationException(String message) : base(message)
        {
            ErrorCode = (Int32)FoundationIF.ExceptionBase.ErrorCode.NON;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">説明</param>
        /// <param name="inner">内部での例外</param>
        public CommunicationException(String message, Exception inner) : base(message, inner)
        {
            ErrorCode = (Int32)FoundationIF.ExceptionBase.ErrorCode.NON;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">説明</param>
        /// <param name="errorCode">エラーコード</param>
        public CommunicationException(String message, int errorCode): base(message)
        {
            // The code is stored exactly as passed, so callers supply either ErrorCode values or
            // the Communication_* constants.
            ErrorCode = errorCode;
        }

        public Int32 ErrorCode
        {
            get { return (errorCodeValue); }
            set { errorCodeValue = value; }
        }
    }
}
