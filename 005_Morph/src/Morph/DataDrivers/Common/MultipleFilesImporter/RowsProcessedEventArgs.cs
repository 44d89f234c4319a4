/*
 * Packs a file path and a row count into read-only event data, both set once in the constructor
 * and exposed through getters.
 */
namespace Morph.DataDrivers.Common.MultipleFilesImporter
{
    using System;

    public class RowsProcessedEventArgs : EventArgs
    {
        // --------------------
        // FIELDS SECTION
        // --------------------

        public RowsProcessedEventArgs(string filePath, int rowsProcessed)
        {
            // Rejecting null here means FilePath never returns null; an empty path is still
            // accepted.
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            this.filePath = filePath;
            // The count is stored unchecked, so zero or negative values pass through as given.
            this.rowsProcessed = rowsProcessed;
        }

        private readonly string filePath;
        private readonly int rowsProcessed;

        // --------------------
        // PROPERTIES SECTION
        // --------------------

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
        }

        public int RowsProcessed
        {
            get
            {
                return this.rowsProcessed;
            }
        }
    }
}
