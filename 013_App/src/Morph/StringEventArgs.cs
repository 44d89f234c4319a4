using System;

namespace Morph
{
    /// <summary>
    /// Represents the event data with a string value.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Value starts empty but takes whatever the constructor receives, including null.
        /// </summary>
        public string Value { get; set; } = string.Empty;

        public StringEventArgs(string value)
        {
            Value = value;
        }
    }
}
