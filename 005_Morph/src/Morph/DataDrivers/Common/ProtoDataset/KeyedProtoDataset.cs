namespace Morph.DataDrivers.Common.ProtoDataset
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.DataServices.Aux.Containers;
    using Morph.FSContracts;

    /// <summary>
    /// A class for incrementally constructing a dataset column-by-column, with fast lookup by column name.
    /// </summary>
    public class KeyedProtoDataset
    {
        // --------------------
        // FIELDS SECTION
        // --------------------

        List<ProtoColumn> protoColumns;
        /// <summary>
        /// Maps each column name to its position in protoColumns; CreateColumn is the only place
        /// that writes to it, which keeps the two in step.
        /// </summary>
        Dictionary<string, int> nameToIndex;
        /// <summary>
        /// Counts completed rows; advanced only by AddEmptyRow and CompleteRow, never by the
        /// single-value Add methods.
        /// </summary>
        int currentRow = 0;

        // --------------------
        // CTOR SECTION
        // --------------------

        public KeyedProtoDataset()
        {
            this.protoColumns = [];
            this.nameToIndex = [];
        }

        // --------------------
        // PROPERTIES SECTION
        // --------------------

        /// <summary>
        /// The number of columns created in this dataset.
        /// </summary>
        public int Width
        {
            get
            {
                return this.protoColumns.Count;
            }
        }

        // --------------------
        // METHODS SECTION
        // --------------------

        int CreateColumn(string columnName, ColumnFormat? columnFormat)
        {
            // The format is applied only here, when the column is first created; a later call for
            // an existing column ignores any format passed.
            var protoColumn = columnFormat.HasValue ? new ProtoColumn(columnName, new MetaColumn(columnName, columnFormat!.Value)) : new ProtoColumn(columnName);
            // Pads the new column up to the current row, so a column first seen at row 3 starts
            // with three leading entries and lines up with older columns.
            protoColumn.Offset(this.currentRow);

            this.protoColumns.Add(protoColumn);

            // The new column was just appended, so its index is the last position in the list.
            var columnIndex = this.protoColumns.Count - 1;
            this.nameToIndex[columnName] = columnIndex;

            return columnIndex;
        }

        /// <summary>
        /// Gets the column index by name, creating the column if it doesn't exist.
        /// </summary>
        /// <param name="columnName">Name of the column</param>
        /// <param name="columnFormat">Optional format for new columns</param>
        /// <returns>Index of the column</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int GetOrCreateColumn(string columnName, ColumnFormat? columnFormat)
        {
            // The format argument is used only on a miss; an existing column keeps whatever format
            // it was created with.
            if (!this.nameToIndex.TryGetValue(columnName, out var index))
            {
                index = this.CreateColumn(columnName, columnFormat);
            }

            return index;
        }

        /// <summary>
        /// Appends a numeric value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Numeric value to append.</param>
        public void Add(string columnName, decimal value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].Add(value);
        }

        /// <summary>
        /// Appends a double value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Double value to append.</param>
        /// <param name="addOutOfRangeAsText">Whether a value out of decimal range is added as text.</param>
        public void AddDouble(string columnName, double value, bool addOutOfRangeAsText)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            var column = this.protoColumns[index];
            column.AddDouble(value, addOutOfRangeAsText);
        }

        /// <summary>
        /// Appends a Boolean value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Boolean value to append.</param>
        public void Add(string columnName, bool value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].Add(value);
        }

        /// <summary>
        /// Appends a String value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">String value to append.</param>
        public void Add(string columnName, string value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].Add(value);
        }

        /// <summary>
        /// Appends a date/time value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Date/time value to append.</param>
        public void Add(string columnName, System.DateTime value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            var column = this.protoColumns[index];
            column.AddDateTime(value);
        }

        /// <summary>
        /// Appends a date/time value to the column specified by name.
        /// If the column doesn't exist, it will be created with the given format.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Date/time value to append.</param>
        /// <param name="format">The column format used when the column is created.</param>
        public void Add(string columnName, System.DateTime value, ColumnFormat format)
        {
            // The format matters only if this call creates the column.
            var index = this.GetOrCreateColumn(columnName, format);
            var column = this.protoColumns[index];
            column.AddDateTime(value);
        }

        /// <summary>
        /// Appends an error note to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">Error note to append.</param>
        public void AddError(string columnName, string value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].AddError(value);
        }

        /// <summary>
        /// Appends an empty value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        public void AddNothing(string columnName)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].AddNothing();
        }

        /// <summary>
        /// Parses and appends a value to the column specified by name.
        /// If the column doesn't exist, it will be created.
        /// </summary>
        /// <param name="columnName">Name of the column to append to.</param>
        /// <param name="value">String value to parse and append.</param>
        public void AddParse(string columnName, string value)
        {
            var index = this.GetOrCreateColumn(columnName, null);
            this.protoColumns[index].AddParse(value);
        }

        /// <summary>
        /// Adds an empty row to all columns in the dataset.
        /// </summary>
        public void AddEmptyRow()
        {
            // Only columns that already exist get the empty value; a column created later is
            // padded up to currentRow by CreateColumn instead.
            this.protoColumns.ForEach(a => a.AddNothing());
            this.currentRow++;
        }

        /// <summary>
        /// Completes the current row by appending Nothing to all columns that don't have any value for this row.
        /// Call this after adding all values for a row that may have missing values.
        /// </summary>
        public void CompleteRow()
        {
            // Appends Nothing only to columns still at length currentRow, that is, columns given
            // no value for this row. A column given two values in one row is not trimmed back.
            this.protoColumns.ForEach(this.CompleteRow);
            this.currentRow++;
        }

        /// <summary>
        /// Materializes all ProtoColumns into an array of Field objects in parallel.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel the conversion.</param>
        /// <returns>Array of Field objects representing the dataset.</returns>
        public Field[] ToDataset(CancellationToken cancellationToken)
        {
            // Each parallel iteration writes only its own slot, so the array needs no locking and
            // keeps the column order.
            var fields = new Field[this.protoColumns.Count];

            var opt = new ParallelOptions { CancellationToken = cancellationToken };
            // Cancellation through the token makes Parallel.For throw OperationCanceledException,
            // and no partial array is returned. This assumes no Add or CompleteRow calls run while
            // the conversion is in progress.
            Parallel.For(0, this.protoColumns.Count, opt, i =>
            {
                fields[i] = this.protoColumns[i].ToField();
            });

            return fields;
        }

        void CompleteRow(ProtoColumn protoColumn)
        {
            // Length equal to currentRow means nothing was added for the row being completed. For
            // example, with currentRow 5 and Length 5, one Nothing is appended and Length becomes
            // 6.
            if (protoColumn.Length == this.currentRow)
            {
                // Current row was not filled in this column
                protoColumn.AddNothing();
            }
        }
    }
}
