using System;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json
{
    /// <summary>
    /// Wraps ModifyJson action functionality for data driver
    /// </summary>
    public class JsonModifyDriver
    {
        #region Private Fields

        private readonly Dataset dataset;
        private readonly string columnName;
        private readonly Field field;
        private readonly Func<Field, Field> registerInvolvedField;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes data driver using specified dataset and a column name to modidfy.
		/// </summary>
		/// <param name="dataset"></param>
		/// <param name="columnName"></param>
		public JsonModifyDriver(Dataset dataset, string columnName, Func<Field, Field> registerInvolvedField)
        {
            if (dataset == null) { throw new ArgumentNullException(nameof(dataset)); }
            StringUtil.EnsureNonEmptyStringArgument(columnName, "columnName");
            if (registerInvolvedField == null) { throw new ArgumentNullException(nameof(registerInvolvedField)); }

            this.dataset = dataset;
            this.columnName = columnName;
            this.field = dataset.GetField(columnName);
            this.registerInvolvedField = registerInvolvedField;
        }

		#endregion

		#region Private members

		/// <summary>
		/// Runs the handler over every row and builds a replacement column with the same name and
		/// metadata; the first failing row aborts the whole change, so no partial column is
		/// returned.
		/// </summary>
		private Field[] ModifyColumn(Func<string, int, string> modifyJsonNodeHandler, CancellationToken cancellationToken)
        {
            var newColumn = new ProtoColumn(this.columnName, this.field.MetaColumn);

            int rowNum;
            for (rowNum = 0; rowNum < this.field.Length; rowNum++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Only text cells are modified; a null, error or other typed cell is passed on
                // unchanged.
                if (!(this.field[rowNum] is Cell.Text data))
                {
                    newColumn.Add(this.field[rowNum]);
                    continue;
                }

                try
                {
                    string modifiedJson;
                    modifiedJson = modifyJsonNodeHandler(data.Item, rowNum);
                    newColumn.Add(modifiedJson);
                }
                catch (Exception exc) when (!(exc is OperationCanceledException))
                {
                    throw new JsonModifyException(rowNum, exc);
                }
            }

            // The new field is registered before it replaces the original, so the dataset receives
            // the registered field, not the raw one.
            var newField = registerInvolvedField(newColumn.ToField());
            return DatasetModule.ReplaceField(newField, dataset.Fields);
        }

        #endregion

        /// <summary>
        /// Modifies the column with in-memory JSON nodes by adding new node to each cell in the column.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// New JSON has a LiteralNode (value type) with a provided name.
        /// </summary>
        /// <param name="parentJsonPath">Parent JSON path: where to add new node</param>
        /// <param name="newNodeName">New node to be added to the JSON: new node name</param>
        /// <param name="newValue">New node's value (string literal)</param>
        /// <param name="insertOadatesAsDates">All date/time values are inserted in double quotes.
        /// The consumer of the json output needs to parse it into a date or date time with a specific format.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] AddNodeWithValue(string parentJsonPath, string newNodeName, Cell newValue, bool insertOadatesAsDates, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new AddNodeModifier(parentJsonPath, newNodeName, insertOadatesAsDates, failOnMissingJsonPath);
            // One modifier is built per call and shared by all rows; only the value differs per
            // row, and here it is the same constant cell.
            return ModifyColumn((node, _) => modifier.AddNode(node, newValue), cancellationToken);
        }

        /// <summary>
        /// Modifies the column with in-memory JSON nodes by adding new node to each cell in the column.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// New JSON has a LiteralNode (value type) with a name which was defined by Modify JSON action and value of corresponding cell in valuesColumn.
        /// </summary>
        /// <param name="parentJsonPath">Parent JSON path: where to add new node</param>
        /// <param name="valuesColumnName">Name of the column with new node's values</param>
        /// <param name="newNodeName">New node's name</param>
        /// <param name="insertOadatesAsDates">All date/time values are inserted in double quotes.
        /// The consumer of the json output needs to parse it into a date or date time with a specific format.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] AddNodeWithColumnValues(string parentJsonPath, string valuesColumnName, string newNodeName, bool insertOadatesAsDates, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new AddNodeModifier(parentJsonPath, newNodeName, insertOadatesAsDates, failOnMissingJsonPath);
            var valuesColumn = this.dataset.GetField(valuesColumnName);
            // The values column is read by the same row index as the JSON column, so it is
            // expected to be at least as long as the modified column.
            return ModifyColumn((node, index) => modifier.AddNode(node, valuesColumn[index]), cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes by replacing node by a provided Value.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="jsonPath">Path to the node to replace - except root node</param>
        /// <param name="newValue">New JSON node's value</param>
        /// <param name="insertOadatesAsDates">All date/time values are inserted in double quotes.
        /// The consumer of the json output needs to parse it into a date or date time with a specific format.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] ReplaceNodeWithValue(string jsonPath, Cell newValue, bool insertOadatesAsDates, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new ReplaceNodeModifier(jsonPath, insertOadatesAsDates, failOnMissingJsonPath);
            return ModifyColumn((node, _) => modifier.ReplaceNode(node, newValue), cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes by replacing node by a provided Value for each row.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="jsonPath">Path to the node to replace - except root node</param>
        /// <param name="valuesColumnName">Name of the column with new node's values</param>
        /// <param name="insertOadatesAsDates">All date/time values are inserted in double quotes.
        /// The consumer of the json output needs to parse it into a date or date time with a specific format.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] ReplaceNodeWithColumnValues(string jsonPath, string valuesColumnName, bool insertOadatesAsDates, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new ReplaceNodeModifier(jsonPath, insertOadatesAsDates, failOnMissingJsonPath);
            var valuesColumn = this.dataset.GetField(valuesColumnName);
            // Each row takes its replacement from the same row of the values column; a shorter
            // values column fails at its first missing row.
            return ModifyColumn((node, index) => modifier.ReplaceNode(node, valuesColumn[index]), cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes by renameing node by a provided Value.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="jsonPath">Path to the node to rename - except root node</param>
        /// <param name="newName">New name of the node</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] RenameNodeWithValue(string jsonPath, string newName, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new RenameNodeModifier(jsonPath, failOnMissingJsonPath);
            return ModifyColumn((node, _) => modifier.RenameNode(node, newName), cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes by renaming JSON nodes based on for new node names specified in a another column
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="jsonPath">Path to the node to rename - except root node</param>
        /// <param name="newNamesColumnName">Name of new node's name column</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] RenameNodeWithColumnValues(string jsonPath, string newNamesColumnName, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new RenameNodeModifier(jsonPath, failOnMissingJsonPath);
            var newNamesColumn = this.dataset.GetField(newNamesColumnName);
            return ModifyColumn(
                (node, index) =>
                {
                    // A per-row name is required: nothing or an error cell stops the whole
                    // operation rather than leaving that row's node unchanged.
                    var cell = newNamesColumn[index];
                    if (cell.IsNothing)
                    {
                        throw new Exception("The new node name in the column " + ContractsUtil.ColumnName(newNamesColumnName) +
                            " is empty. In-place rename operation is not possible. Please use DeriveColumn with Copy function instead");
                    }
                    if (cell.IsError)
                    {
                        throw new Exception("The new node name in the column " + ContractsUtil.ColumnName(newNamesColumnName) +
                              " is not valid. In-place rename operation is not possible. Please use DeriveColumn with Copy function instead");
                    }
                    return modifier.RenameNode(node, cell.Content);
                },
                cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes by removing node by jsonPath.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="jsonPath">Path to the node to delete - except root node</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] DeleteNode(string jsonPath, bool failOnMissingJsonPath, CancellationToken cancellationToken)
        {
            var modifier = new DeleteNodeModifier(jsonPath, failOnMissingJsonPath);
            return ModifyColumn((node, _) => modifier.DeleteNode(node), cancellationToken);
        }

        /// <summary>
        /// Modifies a column with in-memory JSON nodes formatting.
        /// Cells with invalid JSON values, empty string cells and null(nothing) values are not modified.
        /// </summary>
        /// <param name="formatMode">Minify - no white space, MakeReadable - indentation and line-endings</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Modified dataset fields</returns>
        public Field[] FormatJson(ModifyJsonFormatMode formatMode, CancellationToken cancellationToken)
        {
            // Every mode other than MakeReadable is handled as minify.
            var beautify = formatMode == ModifyJsonFormatMode.MakeReadable;
            var modifier = new FormatJsonModifier(beautify);
            return ModifyColumn((node, _) => modifier.FormatJson(node), cancellationToken);
        }
    }

    /// <summary>
    /// Error raised when a JSON cell in a row cannot be modified
    /// </summary>
    public class JsonModifyException : Exception
    {
        public JsonModifyException(int rowIndex, string message)
            : base(GetMessage(rowIndex, message))
        {
        }

        public JsonModifyException(int rowIndex, Exception ex)
            : base(GetMessage(rowIndex, ex.Message), ex)
        {
        }

        /// <summary>
        /// Builds the row-labelled message; the row index is zero-based and is turned into the
        /// user-facing row number by the contracts helper.
        /// </summary>
        public static string GetMessage(int rowIndex, string message)
        {
            // The message must be non-empty, so an inner exception with an empty message makes
            // building this exception throw instead.
            StringUtil.EnsureNonEmptyStringArgument(message, StringResolver.Lookup(-1523364957));
            return StringResolver.Lookup(-1523434533) + ContractsUtil.RowNumberFromIndex(rowIndex).ToLower() + StringResolver.Lookup(-1523328827) + message;
        }
    }
}
