using System;

namespace Sage.PL.JPK_SF.Interfaces.Exceptions
{
    /// <summary>
    /// Ends an operation early; the user gets its message as a warning, not as an error.
    /// </summary>
    public class BrokenOperationException : Exception
    {
        public BrokenOperationException(string message) : base(message)
        {
        }
    }
}
