namespace AlveVia
{
    using System;
    using CCWUVIntDecl;
    /// <summary>
    /// This class represents an exception for the LineShaft JALRITO plugin implementation.
    /// </summary>
    internal class AlveViaException : JALRITOException
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AlveViaException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorType">Error type</param>
        /// <param name="message">Error Message</param>
        public AlveViaException(ErrorType errorType, string message)
            : base(errorType, message)
        {
        }

        /// <summary>
        /// Keeps the original exception as the inner exception so the cause survives when the error
        /// is wrapped with an ErrorType.
        /// </summary>
        public AlveViaException(ErrorType errorType, string message, Exception innerException)
            : base(errorType, message, innerException)
        {
        }
    }
}
