using System;

namespace Morph.CSContracts.Exceptions
{
    /// <summary>
    /// A state the program should never reach (a fault of the program, not of the user's input or data).
    /// </summary>
    public class SystemFailureException : Exception
    {
        public SystemFailureException(string message) : base(message)
        {
        }

        public SystemFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
