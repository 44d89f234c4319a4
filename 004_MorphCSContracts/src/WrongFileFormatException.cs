using System;

namespace Morph.CSContracts
{
    public class WrongFileFormatException : Exception
    {
        /// <summary>
        /// inner is required, because its Message is read while building this exception's message.
        /// </summary>
        public WrongFileFormatException(Exception inner)
            : base("Wrong file format. " + inner.Message, inner)
        {
        }
    }
}
