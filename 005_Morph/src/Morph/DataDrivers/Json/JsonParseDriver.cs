using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json.JsonPath;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json
{
    /// <summary>
    /// Wraps ParseJson action functionality for data driver
    /// </summary>
    public class JsonParseDriver
    {
		#region Private Fields

		private readonly Dataset dataset;
        private readonly JsonParseDriverOptions options;
        private readonly CancellationToken cancellationToken;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes parser from the specified dataset with a specified column and specified parsing options
        /// </summary>
        /// <param name="dataset">Dataset to extract JSON paths from</param>
        /// <param name="options">Parser initialization options</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public JsonParseDriver(Dataset dataset, JsonParseDriverOptions options, CancellationToken cancellationToken)
        {
            if (dataset == null) { throw new ArgumentNullException(nameof(dataset)); }

            this.dataset = dataset;
            this.options = options;
            this.cancellationToken = cancellationToken;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Extracts distinct list of JSON paths from the dataset by processing
        /// </summary>
        /// <param name="dataset">Dataset to extract JSON paths from</param>
        /// <param name="columnName">Column to extrat JSON paths from</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of JSON paths</returns>
        public static string[] GetJsonPaths(Dataset dataset, string columnName, CancellationToken cancellationToken)
        {
            return JsonPathExtractor.GetJsonPaths(dataset, columnName, cancellationToken)
                // we ignore json path types here intentionally to not break anything
                .Select(p => p.JsonPath).ToArray();
        }

        public static string[] GetChildJsonPaths(Dataset dataset, string columnName, string jsonPath, CancellationToken cancellationToken)
        {
            return JsonPathExtractor.GetJsonPathsFromRoot(dataset, columnName, jsonPath, cancellationToken)
                // we ignore json path types here intentionally to not break anything
                .Select(p => p.JsonPath).ToArray();
        }

        /// <summary>
        /// Parses specified dataset column to separate fields
        /// </summary>
        /// <param name="registerNewFields">A callback function to register flow blocks involved in the computation</param>
        /// <returns>List of new dataset fields</returns>
        public Field[] ParseColumn(Func<Field[], Field[]> registerNewFields)
        {
            var columnIndex = dataset.GetFieldIndex(options.ColumnName);
            var field = dataset.Fields[columnIndex];

            Field[] newFields;
            Field[] datasetFields;

            // Only a non-empty column is parsed; an empty one yields column headers without rows
            // so the output shape stays predictable.
            if (field.Length > 0)
            {
                var (newColumns, protoColumnsMap) = ParseField(field);

                newFields = DatasetModule.FromProtoColumns(newColumns);

                var useOriginalNames = options.ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName;
                newFields = Array.ConvertAll(newFields,
                    x => new Field(JsonHelper.getParsedFieldName(x.Name, options.JsonPath, useOriginalNames), x.Column));

				// Repeat the rows in new fields since ParseJson in parse mode is cross product of 1-n mapping
				// between dataset rows and new cross product rows
				datasetFields = DatasetModule.SelectRows(protoColumnsMap.ToArray(), cancellationToken, dataset.Fields);
            }
            else
            {
                // With all paths requested and no rows, the child paths cannot be discovered, so
                // no columns are added.
                if (options.LoadAllPaths)
                {
                    newFields = new Field[0];
                }
                else
                {
                    var useOriginalNames = options.ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName;
                    // With selected paths, empty columns are still created under the same names a
                    // parse would give, so later steps find them.
                    newFields = Array.ConvertAll(
                        JsonHelper.getParsedFieldNames(options.SelectedChildPaths, options.JsonPath, useOriginalNames),
                        FieldModule.createZeroLengthColumn);
                }
                datasetFields = dataset.Fields;
            }

            // Register blocks involved in column changes
            newFields = registerNewFields(newFields);

            // The new fields go in at the original column's position; the original is kept or
            // dropped according to DontDeleteOriginalColumn.
            return DatasetModule.InsertFields(newFields, columnIndex, options.DontDeleteOriginalColumn, datasetFields);
        }

        /// <summary>
        /// Returns the parsed columns plus a row map: one entry per produced row holding its source
        /// row index. Example: rows producing 2, 0 and 3 parsed rows give [0, 0, 2, 2, 2].
        /// </summary>
        private (ProtoColumn[], List<int>) ParseField(Field field)
        {
            var jsonParser = JsonParserFactory.CreateParser(options);
            var protoColumnsMap = new List<int>();

            for (var rowIndex = 0; rowIndex < field.Length; rowIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A non-text cell stops the parse and the error reports a one-based row number.
                if (!(field[rowIndex] is Cell.Text text))
                {
                    throw new Exception($"{StringResolver.Lookup(-1523434574)}{rowIndex + 1}{StringResolver.Lookup(-1523434606)}");
                }

                var parsedJson = JsonHelper.parseJsonDefault(text.Item);
                if (parsedJson.IsError)
                {
                    throw new Exception($"{StringResolver.Lookup(-1523434574)}{rowIndex + 1}{StringResolver.Lookup(-1523328827)}{parsedJson.ErrorValue}");
                }

                // A row where the path matches nothing is an error, not an empty result, so each
                // source row gives at least the rows its matches produce.
                var tokens = JsonHelper.getJsonTokens(parsedJson.ResultValue, options.JsonPath, false);
                if (tokens.IsError)
                {
                    throw new Exception(StringResolver.Lookup(-1523433570) + StringUtil.InDoubleQuotes(options.JsonPath), tokens.ErrorValue);
                }

                if (tokens.ResultValue.Length == 0)
                {
                    throw new Exception($"{StringResolver.Lookup(-1523434653)}{StringUtil.InDoubleQuotes(options.JsonPath)}{StringResolver.Lookup(-1523434669)}{rowIndex + 1}{StringResolver.Lookup(-1523434695)}");
                }

                // The parser reports how many rows it appended for this source row, which keeps
                // the row map aligned with the proto columns.
                var parsedCount = jsonParser.ParseJTokens(tokens.ResultValue, cancellationToken);
                // A count of zero adds no entry, so that source row is left out of the selected
                // rows.
                protoColumnsMap.AddRange(Enumerable.Repeat(rowIndex, parsedCount));
            }

            return (jsonParser.GetProtoColumns(), protoColumnsMap);
        }

        #endregion
    }
}
