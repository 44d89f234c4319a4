using System;

namespace Morph.DataDrivers.Database.Helpers {
    /// <summary>
    /// A cell that could not be written to the database; names the field and the row, and keeps the cause.
    /// </summary>
    public class CellExportException : Exception {
        public CellExportException(string fieldName, int rowIndex, Exception innerException)
            : base($"Field '{fieldName}', row {rowIndex}: {innerException?.Message}", innerException) {
            FieldName = fieldName;
            RowIndex = rowIndex;
        }

        public string FieldName { get; }
        public int RowIndex { get; }
    }
}
