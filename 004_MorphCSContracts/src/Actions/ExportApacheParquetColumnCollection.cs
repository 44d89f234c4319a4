using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
    {
    /// <summary>
    /// Describes a collection of column definitions for the output parquet file.
    /// </summary>
    public class ExportApacheParquetColumnCollection : XmlPersistableKeyedCollection<string, ExportApacheParquetColumn>
        {
        /// <summary>
        /// Constructs the ExportApacheParquetColumnCollection item.
        /// </summary>
        public ExportApacheParquetColumnCollection()
            {
            }

        /// <summary>
        /// Constructs the ExportApacheParquetColumnCollection item.
        /// </summary>
        /// <param name="items">The initial items in the collection.</param>
        public ExportApacheParquetColumnCollection(IEnumerable<ExportApacheParquetColumn> items)
            {
            // Takes the items in order.
            AddRange(items);
            }

        /// <summary>
        /// Gets the element name when serializing the collection to a file.
        /// </summary>
        protected override string ElementName
            {
            // Every column is stored as a "Column" child element.
            get { return "Column"; }
            }

        /// <summary>
        /// Gets the key to be used when saving the item to a file.
        /// This key is also used to recover the item during deserialization without the
        /// need to read the new item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The key.</returns>
        protected override string GetKeyForItem(ExportApacheParquetColumn item)
            {
            // The column name is the key, so names must be unique within the collection.
            return item.Name;
            }

        /// <summary>
        /// Inserts an item at the specified index, throwing an exception
        /// if such an item already exists.
        /// </summary>
        /// <param name="index">The zero-based index at which the item should be inserted.</param>
        /// <param name="item">The item.</param>
        protected override void InsertItem(int index, ExportApacheParquetColumn item)
            {
            // A duplicate name throws before insertion, which leaves the collection unchanged.
            if (this.KeyExists(item.Name))
                throw new Exception("Cannot add a column, a column with the same name already exists.");

            base.InsertItem(index, item);
            }

        /// <summary>
        /// Gets names of the columns defined in the collection.
        /// </summary>
        public IEnumerable<string> Names
            {
            get
                {
                // Deferred LINQ query: it reflects the contents at the time it is enumerated, not
                // at the time of the call.
                return this.Select(x => x.Name);
                }
            }

        /// <summary>
        /// Validates settings of the columns collection. Checks integrity and consistency of properties.
        /// </summary>
        /// <param name="res">The error collection where validation errors are accumulated to.</param>
        public void ValidateProperties(ErrorCollection res)
            {
            // An empty collection gives a single error, and per-column checks are skipped.
            if (this.Count == 0)
                {
                res.AddError(new Error("No columns are defined for export."));
                return;
                }
            // Errors from every column are accumulated; the loop does not stop at the first bad
            // column.
            foreach (ExportApacheParquetColumn column in this)
                {
                column.ValidateProperties(res);
                }
            }

        /// <summary>
        /// Collects the names of columns referenced by the object.
        /// </summary>
        /// <param name="refColumnNames">Collection to add the column names to.</param>
        public void CollectColumnNames(List<string> refColumnNames)
            {
            foreach (ExportApacheParquetColumn column in this)
                {
                column.CollectColumnNames(refColumnNames);
                }
            }

        /// <summary>
        /// Copies the object.
        /// </summary>
        /// <returns>The copy of the object.</returns>
        public ExportApacheParquetColumnCollection Clone()
            {
            // Each column is cloned, so the new collection shares no column objects with this one.
            return new ExportApacheParquetColumnCollection(this.Select(x => x.Clone()));
            }

        /// <summary>
        /// Generates documentation for the columns collection.
        /// </summary>
        /// <param name="step">The documentation step.</param>
        public void GenerateDocumentation(Step step)
            {
            // Three columns: name, type description and notes, under one header row.
            Documentation.Table table = new Documentation.Table(3);
            table.AddRow("Column Name", "type", "Notes");
            foreach (ExportApacheParquetColumn column in this)
                {
                // Notes accumulate. For example, a nullable unsigned Int64 column gets "NULL
                // values allowed" followed by "integers are unsigned", combined by
                // StringUtil.AppendIfNotEmpty.
                string columnNotes = string.Empty;
                if (column.CanBeNull)
                    {
                    columnNotes = "NULL values allowed";
                    }
                // The unsigned note applies only to Int64 and the UTC note only to Timestamp,
                // matching which flags Read and Save keep.
                if (column.Type == ApacheParquetColumnType.Int64 && column.Unsigned)
                    {
                    columnNotes = StringUtil.AppendIfNotEmpty(columnNotes) + "integers are unsigned";
                    }
                if (column.Type == ApacheParquetColumnType.Timestamp && column.IsAdjustedToUTC)
                    {
                    columnNotes = StringUtil.AppendIfNotEmpty(columnNotes) + "dates are UTC-adjusted";
                    }
                table.AddRow(column.Name, EnumUtil.GetEnumDescription(column.Type), columnNotes);
                }
            step.Items.Add(table);
            }
        }
    }
