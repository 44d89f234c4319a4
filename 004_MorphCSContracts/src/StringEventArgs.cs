using System;

namespace Morph.CSContracts
{
    /// <summary>
    /// The event data of a <see cref="StringEventHandler"/>: a string value.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
