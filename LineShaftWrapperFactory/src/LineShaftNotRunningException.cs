/*
 * Exception that carries only a message, passed on to Exception.
 */
using System;

namespace LineShaftWrapper
{
    public class LineShaftNotRunningException : Exception
    {
        public LineShaftNotRunningException(String message)
            : base(message)
        {
        }
    }
}
