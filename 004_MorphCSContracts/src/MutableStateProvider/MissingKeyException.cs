/*
 * Exception for a lookup whose key has no stored value; it always carries the fixed default
 * message.
 */
using Morph.CSContracts.MutableStateProvider;

namespace Morph.CSContracts.MutableStateProvider
{
    public class MissingKeyException : MutableStateException
    {
        public const string DefaultMessage = @"No value with such key exists";

        public MissingKeyException() : base(DefaultMessage)
        {

        }
    }
}
