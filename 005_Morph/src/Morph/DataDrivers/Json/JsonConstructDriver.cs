/*
 * Builds JSON-valued columns from a Dataset, using options set through properties or copied from a
 * ConstructJsonAction. Preview and ConstructFields both go through _ConstructFields, which
 * validates the options and then picks one of four cases from Mode and GroupByColumns. Without
 * grouping, the whole dataset collapses into a single row: either one column holding every row as
 * JSON, or one JSON column per source column. With grouping, row indices are grouped by the group
 * columns, and each non-empty group yields one output row with its key values beside JSON built
 * from its other columns. Per-column date flags built in the constructor tell JsonRowWriter which
 * values are dates.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;

namespace Morph.DataDrivers.Json;

/// <summary>
/// Json field constructor.
/// </summary>
public class JsonConstructDriver
{
    /// <summary>
    /// Row cap used by Preview. In the grouped cases it limits both the number of groups and the
    /// row indices kept per group: with 20, only the first 20 groups are rendered, each from at
    /// most its first 20 rows.
    /// </summary>
    public const int PREVIEW_ROWS_NUMBER = 20;

    readonly Dataset _source;
    ConstructJsonMode _mode;
    string _columnName = string.Empty;
    bool _makeArrayForSingleObject;
    bool _excludeNullsFromArrays;
    bool _groupByColumns;
    StringCollection _groupColumns = new();
    /// <summary>
    /// Maps each column name to whether its format is a date format. Every lookup by field name
    /// assumes the name is present, since the Dictionary indexer throws otherwise.
    /// </summary>
    readonly Dictionary<string, bool> _dateColumnByName;
    readonly CancellationToken _cancellationToken;

    public JsonConstructDriver(Dataset dataset, CancellationToken cancellationToken)
    {
        if (dataset == null)
            throw new ArgumentNullException(nameof(dataset));
        _source = dataset;
        _cancellationToken = cancellationToken;

        // Built once per driver from the dataset's column formats; ToDictionary throws if two
        // entries share a key.
        _dateColumnByName = DataDriversUtil.GetColumnFormats(dataset).ToDictionary(t => t.Key, t => ContractsUtil.IsDateColumnFormat(t.Value));
    }

    /// <summary>
    /// The chained constructor runs first, so a null dataset is reported before a null action.
    /// </summary>
    public JsonConstructDriver(Dataset dataset, ConstructJsonAction action, CancellationToken cancellationToken) : this(dataset, cancellationToken)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));
        Mode = action.Mode;
        ColumnName = action.ColumnName;
        MakeArrayForSingleObject = action.MakeArrayForSingleObject;
        ExcludeNullsFromArrays = action.ExcludeNullsFromArrays;
        GroupByColumns = action.GroupByColumns;
        GroupColumns = action.GroupColumns;
    }

    public ConstructJsonMode Mode
    {
        get => _mode;
        set => _mode = value;
    }

    public string ColumnName
    {
        get => _columnName;
        set => _columnName = value;
    }

    public bool MakeArrayForSingleObject
    {
        get => _makeArrayForSingleObject;
        set => _makeArrayForSingleObject = value;
    }

    public bool ExcludeNullsFromArrays
    {
        get => _excludeNullsFromArrays;
        set => _excludeNullsFromArrays = value;
    }

    public bool GroupByColumns
    {
        get => _groupByColumns;
        set => _groupByColumns = value;
    }

    public StringCollection GroupColumns
    {
        get => _groupColumns;
        set => _groupColumns = value;
    }

    /// <summary>
    /// Creates a new dataset based on the given dataset with a new JSON column without producing actual strings.
    /// </summary>
    /// <returns>The new dataset</returns>
    public (Dataset full, Dataset incremental) Preview()
    {
        // Both results use the same 20-row cap and differ only in the preview flag handed to
        // JsonRowWriter.Create, so validation and grouping run twice.
        const int rowsNumber = PREVIEW_ROWS_NUMBER;
        var fullResult = _ConstructFields(rowsNumber, false);
        var incrementalResult = _ConstructFields(rowsNumber, true);

        return (fullResult.GetDataset(), incrementalResult.GetDataset());
    }

    /// <summary>
    /// Creates a new dataset based on the given dataset with a new JSON column while producing actual strings.
    /// </summary>
    /// <returns>The new dataset</returns>
    public Result ConstructFields()
    {
        // A row count of zero means no cap: every row, or every group with all its rows, is
        // rendered.
        return _ConstructFields(0, false);
    }

    void _CheckInvalidInput()
    {
        // Only ObjectPerRowArrayFromObjects needs a target name; ArrayPerColumn names each output column after
        // its source column.
        if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects && string.IsNullOrEmpty(ColumnName))
        {
            throw new Exception("Column name is empty");
        }

        // Grouping needs at least one group column, and CheckMissingColumns compares the named
        // columns against the source before any work starts.
        if (GroupByColumns)
        {
            if (GroupColumns.IsListNullOrEmpty())
            {
                throw new Exception("Current mode 'GroupColumns' cannot be used because no columns are specified to group by.");
            }

            DataDriversUtil.CheckMissingColumns(GroupColumns, _source);
        }
    }

    Result _ConstructFields(int rows, bool preview)
    {
        // Validation runs on every call because the options are settable properties and can change
        // between calls.
        _CheckInvalidInput();
        if (GroupByColumns)
        {
            var groupFields = DatasetModule.SelectFields(GroupColumns, _source.Fields);
            // Every source column not used for grouping becomes a value rendered into JSON, and
            // keepFieldsToDate holds one date flag per kept field at the same index.
            var keepFields = DatasetModule.SelectFields(_source.FieldNames.Except(GroupColumns), _source.Fields);
            var keepFieldsToDate = Array.ConvertAll(keepFields, _ShouldKeptFieldBeConvertedToDate);

            // Yields one array of row indices per group; the cancellation token is passed through
            // so a long grouping can be stopped.
            var groupedRows = Morph.DataServices.RowGrouping.groupFields(_source.Length, _cancellationToken, groupFields);
            var state = new JsonGroupingState
            {
                GroupFields = groupFields,
                RowGroups = groupedRows,
                ValueFields = keepFields,
                IsDateFlags = keepFieldsToDate
            };
            // Only these two modes are handled; any other Mode value throws, in both the grouped
            // and the ungrouped branch.
            if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
                return _FlatVsGroupCase(state, rows, preview);
            if (Mode == ConstructJsonMode.ArrayPerColumn)
                return _GroupVsGroupCase(state, rows, preview);

            throw new UnsupportedEnumValueException(Mode);
        }

        if (Mode == ConstructJsonMode.ObjectPerRowArrayFromObjects)
            return _FlatVsFlatCase(rows, preview);
        if (Mode == ConstructJsonMode.ArrayPerColumn)
            return _GroupVsFlatCase(rows, preview);

        throw new UnsupportedEnumValueException(Mode);
    }

    Result _FlatVsFlatCase(int rows, bool preview)
    {
        _cancellationToken.ThrowIfCancellationRequested();

        // One date flag per source field, matched by field position.
        var toDateFlags = Array.ConvertAll(_source.Fields, IsDateColumn);
        var constructibleFields = _GetFirstRowsWhenPreview(_source, rows);
        using var jsonArray = JsonRowWriter.Create(preview);
        jsonArray.WriteTable(constructibleFields, toDateFlags, MakeArrayForSingleObject, _cancellationToken);

        // The whole table becomes one JSON value in a single-row constant column named ColumnName,
        // so the result has one row and one column.
        var jsonField = new Field(ColumnName, new ConstantColumn(1, jsonArray.ToCell()));
        return new Result(new[] {jsonField});
    }

    Result _FlatVsGroupCase(JsonGroupingState tempData, int rows, bool preview)
    {
        _cancellationToken.ThrowIfCancellationRequested();

        // One builder per group column receives the group's key values, one value per rendered
        // group.
        var groupedByProtoColumns = Array.ConvertAll(tempData.GroupFields, f => new ColumnBuilder(f.Name, f.MetaColumn));
        var protoColumn = new ProtoColumn(ColumnName);
        var rowsOfGroups = _GetFirstRowsWhenPreview(tempData.RowGroups, rows);

        // Preference for an external for loop here to improve the readability and follow more closely a "producer-consumer' strategy.
        // Also ensure faster concatenation performance for .NET strings since there won't be multiple arrays concatenated at the same time.
        using var jsonArray = JsonRowWriter.Create(preview);
        for (var i = 0; i < rowsOfGroups.Length; i++)
        {
            var indices = rowsOfGroups[i];
            // Empty groups are skipped, so they add neither a key row nor a JSON value, and the
            // builders and protoColumn stay the same length.
            if (indices.Length == 0)
                continue;

            // Key values are read from the group's first row, which relies on all rows of a group
            // sharing them.
            _FillConstructibleColumn(tempData.GroupFields, indices[0], groupedByProtoColumns);

            jsonArray.WriteSelectedTable(tempData.ValueFields, indices, tempData.IsDateFlags, MakeArrayForSingleObject, _cancellationToken);
            // The text is taken before Reset, which clears the single reused writer for the next
            // group.
            protoColumn.Add(jsonArray.ToString());
            jsonArray.Reset();
        }

        return new Result(groupedByProtoColumns, protoColumn);
    }

    Result _GroupVsFlatCase(int rows, bool preview)
    {
        _cancellationToken.ThrowIfCancellationRequested();

        // One output field per source column, named after it, each a one-row column holding that
        // column's values as a JSON array; a three-column source yields three fields of one row
        // each.
        var rules = new Field[_source.Width];
        var constructibleFields = _GetFirstRowsWhenPreview(_source, rows);
        using (var jsonArray = JsonRowWriter.Create(preview))
        {
            for (var i = 0; i < constructibleFields.Length; i++)
            {
                var field = constructibleFields[i];
                // ExcludeNullsFromArrays and the column's date flag from the format map control
                // how each value is written.
                jsonArray.WriteRow(field, ExcludeNullsFromArrays, _dateColumnByName[field.Name], _cancellationToken);
                rules[i] = new Field(constructibleFields[i].Name, new ConstantColumn(1, jsonArray.ToCell()));
                jsonArray.Reset();
            }
        }

        return new Result(rules);
    }

    Result _GroupVsGroupCase(JsonGroupingState tempData, int rows, bool preview)
    {
        _cancellationToken.ThrowIfCancellationRequested();

        var keptFields = tempData.ValueFields;

        var groupedByProtoColumns = Array.ConvertAll(tempData.GroupFields, f => new ColumnBuilder(f.Name, f.MetaColumn));
        var jsonProtoColumns = Array.ConvertAll(tempData.ValueFields, bi => new ProtoColumn(bi.Name));
        // One JSON proto column per kept field, named after it; each gets one value per non-empty
        // group, matching the group builders row for row.
        var rowsOfGroups = _GetFirstRowsWhenPreview(tempData.RowGroups, rows);

        // Preference for one more external for loop here to improve the readability and follow more closely a "producer-consumer' strategy.
        // Also ensure faster concatenation performance for .NET strings since there won't be multiple arrays concatenated at the same time.
        using (var jsonArray = JsonRowWriter.Create(preview))
        {
            // We iterate through all row indices
            for (var i = 0; i < rowsOfGroups.Length; i++)
            {
                var indices = rowsOfGroups[i];
                if (indices.Length == 0)
                    continue;

                // We construct the single constant value for the groupby columns
                _FillConstructibleColumn(tempData.GroupFields, indices[0], groupedByProtoColumns);

                // for every kept column, we create a json string of the group and add it to the proto column
                for (var col = 0; col < keptFields.Length; col++)
                {
                    // IsDateFlags shares its index with ValueFields, so col selects the matching
                    // flag.
                    var isDateColumn = tempData.IsDateFlags[col];
                    jsonArray.WriteSelectedRow(keptFields[col], indices, ExcludeNullsFromArrays, isDateColumn, _cancellationToken);
                    jsonProtoColumns[col].Add(jsonArray.ToString());
                    jsonArray.Reset();
                }
            }
        }
        return new Result(groupedByProtoColumns, jsonProtoColumns);
    }

    static Field[] _GetFirstRowsWhenPreview(Dataset source, int rows)
    {
        // With rows set to 20 this keeps row positions 0 through 19 of every field; zero or less
        // returns the fields unchanged.
        return rows <= 0 ? source.Fields : DatasetModule.keepRows(0, rows - 1, source.Fields);
    }

    static int[][] _GetFirstRowsWhenPreview(int[][] groupedRows, int rows)
    {
        var rowsCount = rows;
        var rowsInGroup = groupedRows;
        if (rowsCount <= 0)
            return rowsInGroup;

        // With 50 groups and a cap of 20, this keeps 20 groups, each truncated to its first 20
        // indices, while a group with 5 indices keeps all 5. Each parallel iteration writes only
        // its own slot of result.
        var min = Math.Min(rowsInGroup.Length, rowsCount);
        var result = new int[min][];
        Parallel.For(0, min, m => { result[m] = ArrayModule.Truncate(rowsCount, rowsInGroup[m]); });
        return result;
    }

    static void _FillConstructibleColumn(Field[] groupFields, int row, ColumnBuilder[] groupbyColumns)
    {
        // The arrays are paired by index, so each group field feeds the builder at the same
        // position.
        if (groupFields.Length != groupbyColumns.Length)
        {
            throw new ArgumentException("Internal error: fields to group by and columns to madeup must match");
        }

        for (var i = 0; i < groupFields.Length; i++)
        {
            groupbyColumns[i].Add(groupFields[i][row]);
        }
    }

    /// <summary>
    /// Used with Array.ConvertAll to build a flag array parallel to a field array.
    /// </summary>
    bool IsDateColumn(Field f)
    {
        return _dateColumnByName[f.Name];
    }

    bool _ShouldKeptFieldBeConvertedToDate(Field f)
    {
        return _dateColumnByName[f.Name];
    }

    /// <summary>
    /// Carries the grouping outputs from _ConstructFields to the grouped cases: GroupFields
    /// supplies key values, RowGroups the row indices of each group, and IsDateFlags lines up index
    /// by index with ValueFields.
    /// </summary>
    struct JsonGroupingState
    {
        public Field[] GroupFields;
        public int[][] RowGroups;
        public Field[] ValueFields;
        public bool[] IsDateFlags;
    }

    /// <summary>
    /// Holds the constructed JSON fields and, in the grouped cases, the group key fields that sit
    /// beside them row for row.
    /// </summary>
    public class Result
    {
        readonly Field[] _groupedFields;
        readonly Field[] _jsonFields;

        public Result(ColumnBuilder[] groupedProtoColumns, ProtoColumn[] jsonProtoColumns)
        {
            if (groupedProtoColumns == null)
                throw new ArgumentNullException(nameof(groupedProtoColumns));
            if (jsonProtoColumns == null)
                throw new ArgumentNullException(nameof(jsonProtoColumns));

            _groupedFields = DatasetModule.FromColumnBuilders(groupedProtoColumns);
            // Array covariance lets the ProtoColumn array be passed where an IProtoColumn array is
            // expected.
            IProtoColumn[] ccs = jsonProtoColumns;
            _jsonFields = DatasetModule.FromProtoColumns(ccs);
        }

        /// <summary>
        /// Instanciate the result for the case where the result dataset contains only the constructed
        /// Json rows/fields.
        /// </summary>
        /// <param name="jsonFields">A Json Field array. The array will contain 1 or more fields</param>
        public Result(Field[] jsonFields)
        {
            if (jsonFields == null)
            {
                throw new ArgumentNullException(nameof(jsonFields), "Internal error: Json construction result must always contain one or more column element");
            }

            // Ungrouped results carry no key fields, so GroupedFields is an empty array rather
            // than null.
            _groupedFields = new Field[0];
            _jsonFields = jsonFields;
        }

        public Result(ColumnBuilder[] groupedProtoColumns, ProtoColumn jsonProtoColumn) : this(groupedProtoColumns, new[] {jsonProtoColumn})
        {
        }

        public Field[] GroupedFields => _groupedFields;

        public Field[] JsonFields => _jsonFields;

        public Field[] GetFields()
        {
            // JSON fields are passed ahead of the grouped fields.
            return DatasetModule.AppendFields(JsonFields, GroupedFields);
        }

        public Dataset GetDataset()
        {
            return new Dataset(GetFields());
        }
    }
}
