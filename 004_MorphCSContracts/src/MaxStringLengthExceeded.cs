using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// A text record or value longer than the permitted number of characters; thrown by the text readers so that a
    /// file without record boundaries is not buffered without end.
    /// </summary>
    public class MaxStringLengthExceeded : Exception
    {
        public MaxStringLengthExceeded(int maxLength)
            : base("A text value exceeds the maximum permitted length of " + maxLength + " characters.")
        {
        }
    }
}
