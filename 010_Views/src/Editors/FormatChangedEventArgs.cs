using System;

namespace Editors
{
    /// <summary>
    /// The event data of the editors' text-valued events (a search text, a column name, a message of a data
    /// browser or connector editor): the text, read as <see cref="Value"/>.
    /// </summary>
    internal class FormatChangedEventArgs : EventArgs
    {
        public FormatChangedEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    internal delegate void SearchChangedHandler(object sender, FormatChangedEventArgs e);
}
