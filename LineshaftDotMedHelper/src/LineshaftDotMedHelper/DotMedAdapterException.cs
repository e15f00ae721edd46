/*
 * Carries an ErrorType alongside the usual message and inner exception, so callers can branch on a
 * category instead of parsing text; the parameterless constructor sets ET_UNKNOWN.
 */
using System;

namespace LineshaftDotMedHelper
{
    public class DotMedAdapterException : Exception
    {
        private ErrorType m_eType;
        public ErrorType Type {
            get { return m_eType; }
        }
        /// <summary>
        /// This override only forwards to the base message, so it behaves like Exception.Message.
        /// </summary>
        public override string Message
        {
            get
            {
                return base.Message;
            }
        }

        public DotMedAdapterException()
        {
            m_eType = ErrorType.ET_UNKNOWN;
        }

        public DotMedAdapterException(ErrorType errorType, string message)
            : base(message)
        {
            m_eType = errorType;
        }

        public DotMedAdapterException(ErrorType errorType, string message, Exception innerException)
            : base(message, innerException)
        {
            m_eType = errorType;
        }
    }
}
