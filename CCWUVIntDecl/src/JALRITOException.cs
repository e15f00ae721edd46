/*
 * Exception type used across this library. Along with its message it carries an ErrorType code, so
 * callers can tell failures such as a non-administrator user or a failed deployment apart.
 */
using System;
using System.Security;

namespace CCWUVIntDecl
{
    public class JALRITOException : Exception
    {
        ErrorType m_eType;

        public ErrorType Type
        {
            get { return m_eType; }
        }

        public override string Message
        {
            get{return base.Message;}
        }

        public JALRITOException()
            : base()
        {
            // The parameterless constructor records ET_UNKNOWN.
            m_eType = ErrorType.ET_UNKNOWN;
        }

        public JALRITOException(ErrorType errorType, string message)
            : base(message)
        {
            m_eType = errorType;
        }

        public JALRITOException(ErrorType errorType, string message, Exception innerException)
            : base(message, innerException)
        {
            m_eType = errorType;
        }

    }
}
