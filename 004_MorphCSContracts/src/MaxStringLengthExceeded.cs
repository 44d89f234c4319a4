using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// Thrown by the text readers and parsers when a line or value goes past the length they allow.
    /// </summary>
    public class MaxStringLengthExceeded : Exception
    {
        public MaxStringLengthExceeded(int length)
            : base($"The maximum string length was exceeded ({length} characters).")
        {
        }
    }
}
