using System;
using System.ComponentModel;
using System.Windows;

namespace Morph
{
    /// <summary>
    /// Represents the event data for renaming.
    /// </summary>
    public class RenamingEventArgs : Morph.CSContracts.CancelObjectEventArgs
    {
        /// <summary>
        /// Both names are set only by the constructor; the object whose name changes comes from the
        /// base class.
        /// </summary>
        public string OldName { get; private set; } = string.Empty;
        public string NewName { get; private set; } = string.Empty;

        public RenamingEventArgs(object obj, string oldName, string newName) : base(obj)
        {
            OldName = oldName;
            NewName = newName;
        }
    }

    /// <summary>
    /// Represents the event data for sort.
    /// </summary>
    public class SortEventArgs : EventArgs
    {
        public string PropertyName { get; set; } = string.Empty;
        /// <summary>
        /// The default value is ListSortDirection.Ascending until the constructor sets it.
        /// </summary>
        public ListSortDirection Direction { get; set; } = default;

        public SortEventArgs(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }
    }

    /// <summary>
    /// Represents the event data for file drop operation.
    /// </summary>
    public class FileDropEventArgs : EventArgs
    {
        public string FileName { get; set; } = string.Empty;
        /// <summary>
        /// Location is a WPF Point in device-independent units; default is (0,0).
        /// </summary>
        public Point Location { get; set; } = default;

        public FileDropEventArgs(string fileName, Point location)
        {
            FileName = fileName;
            Location = location;
        }
    }
}
