using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

/// <summary> The type describes a table with data of a fixed or dynamic schema. </summary>
internal sealed partial class ColumnScope
{
    /// <summary> Defines how columns of the root table are aligned after each pass </summary>
    public enum PaddingMode
    {
        None,
        AlignToLongest
    }

    public ColumnScope(FilterArgs filterArgs, Schema schema, ColumnScope parent = null)
    {
        m_parent = parent;
        SetSchema(schema);
        m_filterArgs = filterArgs;
    }

    /// <summary> The schema of the table </summary>
    private Schema m_schema = Schema.Dynamic;

    public Schema GetSchema()
    {
        return m_schema;
    }

    /// <summary> Sets the schema of table </summary>
    public void SetSchema(Schema m_schema)
    {
        this.m_schema = m_schema;
    }

    private PaddingMode m_paddingMode;

    private PaddingMode GetPaddingMode()
    {
        // Padding mode is read from the root, so a value set on a child has no effect while it has
        // a parent.
        return m_parent?.GetPaddingMode() ?? m_paddingMode;
    }

    public void SetPaddingMode(PaddingMode paddingMode)
    {
        m_paddingMode = paddingMode;
        // The mode is pushed up to every ancestor so the root sees it.
        if (m_parent != null)
            m_parent.SetPaddingMode(paddingMode);
    }

    private readonly FilterArgs m_filterArgs;

    public FilterArgs GetFilterArgs()
    {
        return m_filterArgs;
    }

    private bool m_isOptional;

    public bool IsOptional()
    {
        return m_isOptional;
    }

    public void SetOptional(bool value)
    {
        m_isOptional = value;
    }

    private int? m_rowLimit;

    public int? GetRowLimit()
    {
        return m_rowLimit;
    }

    public void SetRowLimit(int? value)
    {
        m_rowLimit = value;
    }

    private JToken m_metadata;

    public JToken GetMetadata()
    {
        // Metadata comes from the root, which falls back to the local value only where the root
        // has none.
        return m_parent?.GetMetadata() ?? m_metadata;
    }

    public void SetMetadata(JToken value)
    {
        m_metadata = value;
    }

    /// <summary> Collection of columns belonging to the current table </summary>
    private readonly Dictionary<string, DynamicProtoColumn> m_columns = new Dictionary<string, DynamicProtoColumn>();

    // A list of columns touched (postfilled or filled with data) since the last CompletePass()
    private readonly HashSet<object> m_columnsTouched = new HashSet<object>();

    /// <summary> Stores if a column is required or not. Only used in cases when the schema is Dynamic </summary>
    private readonly Dictionary<string, bool> m_columnsRequirements = new Dictionary<string, bool>();

    /// <summary> A dictionary containing the nested tables (1-to-many relations) of the current table </summary>
    private readonly Dictionary<Guid, ColumnScope> m_nestedTables = new Dictionary<Guid, ColumnScope>();

    private int m_rowIndex;

    public bool IsFirstPass()
    {
        return m_rowIndex == 0;
    }

    public int GetPassCount()
    {
        return m_rowIndex;
    }

    /// <summary> A reference to the parent table passed to the <see cref="GetOrCreateChildScope"/> call</summary>
    private readonly ColumnScope m_parent;

    /// <summary>
    /// Finds and returns a table "nested" (1:n) to the current instance or creates a new nested table if none was found
    /// </summary>
    /// <returns>The found or created nested table</returns>
    public ColumnScope GetOrCreateChildScope(JsonMappingBuilder.MappingRule rule)
    {
        ColumnScope table;
        // One nested table per rule id, so repeated calls with the same rule share rows and
        // columns.
        if (m_nestedTables.TryGetValue(rule.GetId(), out table))
        {
            return table;
        }

        var result = new ColumnScope(GetFilterArgs(), GetSchema(), this);
        result.SetOptional(rule.IsRequired());
        table = result;
        m_nestedTables[rule.GetId()] = table;
        return table;
    }

    /// <summary>
    /// Finds a column by name or creates a new one and adds it to the current table
    /// </summary>
    /// <param name="columnName">Name of the column</param>
    /// <param name="allowSearch">If true, the column is first searched for in the root table and all its nested tables</param>
    /// <param name="metaColumn">Additional column parameters like format, unit, etc.</param>
    /// <returns>The found or created column</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public DynamicProtoColumn GetOrAddColumnWithMeta(string columnName, bool allowSearch, string metaColumn)
    {
        return FindOrCreateColumn(columnName, allowSearch, new MetaColumn(metaColumn));
    }

    public DynamicProtoColumn GetOrAddColumn(string columnName, bool allowSearch)
    {
        return FindOrCreateColumn(columnName, allowSearch, null);
    }

    private DynamicProtoColumn FindOrCreateColumn(string columnName, bool allowSearch, MetaColumn metaColumn)
    {
        if (columnName == null)
            throw new ArgumentNullException(nameof(columnName));
        // The name is recorded as touched in this table even when the column is then found in
        // another table through the search. CompletePass only postfills untouched columns that
        // belong to this table.
        m_columnsTouched.Add(columnName);
        if (m_columns.TryGetValue(columnName, out var result))
            return result;
        if (allowSearch)
        {
            var subTable = this;
            while (subTable.m_parent != null) subTable = subTable.m_parent;
            var soloColumn = subTable.FindDescendantColumn(columnName);
            if (soloColumn != null)
                return soloColumn;
        }

        // The new column gets the number of completed passes so that it can account for the rows
        // that went by before it existed.
        result = metaColumn != null
            ? new DynamicProtoColumn(columnName, m_rowIndex, metaColumn)
            : new DynamicProtoColumn(columnName, m_rowIndex);
        m_columns[columnName] = result;
        return result;
    }

    private DynamicProtoColumn FindDescendantColumn(string columnName)
    {
        if (m_columns.TryGetValue(columnName, out var result))
        {
            return result;
        }
        else
        {
            foreach (var table in m_nestedTables.Values)
            {
                var soloColumn = table.FindDescendantColumn(columnName);
                if (soloColumn != null)
                    return soloColumn;
            }
        }

        return null;
    }
    /// <summary>
    /// Marks column as required or not. Only used in cases when the schema is Dynamic
    /// </summary>
    /// <param name="columnName">Name of column</param>
    /// <param name="isRequired">Is column required</param>
    /// <exception cref="ArgumentNullException"></exception>
    public void SetColumnFlag(string columnName, bool isRequired)
    {
        if (columnName == null)
            throw new ArgumentNullException(nameof(columnName));
        if (m_parent != null)
        {
            // Flags are stored only at the root, so a flag set from any nested table applies to
            // the whole tree by name.
            m_parent.SetColumnFlag(columnName, isRequired);
            return;
        }

        m_columnsRequirements[columnName] = isRequired;
    }

    /// <summary>
    /// Extends table columns and postfills columns. Without this step arrays coming into DT will have different lengths
    /// that implies the whole chaos because DT expects column in a table to be naturally synchronized
    /// </summary>
    public void CompletePass()
    {
        // Every column not touched during this pass gets one postfilled value, so each column
        // grows by exactly one row per pass and all stay in step.
        foreach (var boom in m_columns.Where(a => !m_columnsTouched.Contains(a.Key)))
        {
            boom.Value.Postfill(1);
        }

        // Nested tables finish their pass before the root pads, so padding sees their final
        // lengths for this pass.
        foreach (var t in m_nestedTables.Values)
        {
            t.CompletePass();
        }

        // Padding only runs at the root, because the mode is taken from the root and PadColumns
        // refuses to run in a child table.
        if (GetPaddingMode() != PaddingMode.None && m_parent == null)
        {
            PadColumns();
        }

        // The pass counter advances only after postfill and padding. Clearing the touched set
        // starts the next pass with nothing touched.
        m_rowIndex++;
        m_columnsTouched.Clear();
    }

    /// <summary>
    /// Extends the current table so that all columns are the same size
    /// </summary>
    public void PadColumns()
    {
        // Padding must cover the whole tree at once, which only the root can reach.
        if(m_parent != null) throw new Exception("This method can only be called in the root table");
        if (GetPaddingMode() == PaddingMode.None)
            return;

        switch (GetPaddingMode())
        {
            case PaddingMode.AlignToLongest:
                /*
                * pad all shorter columns so that they all align with the longest column:
                * a column with data repeats its last value, an empty column gets empty values.
                */
                {
                    // Example: column lengths 3, 5 and 5 give min 3 and max 5, so the short column
                    // gets 2 more rows.
                    int min = int.MaxValue, max = int.MinValue;
                    foreach (var column in ColumnScope.EnumerateColumns(this))
                    {
                        min = Math.Min(min, column.Length);
                        max = Math.Max(max, column.Length);
                    }
                    // When all lengths are already equal there is nothing to pad. With no columns
                    // the loop below finds nothing shorter than max.
                    if(min == max)
                        return;
                    foreach (var column in ColumnScope.EnumerateColumns(this).Where(a => a.Length < max))
                    {
                        int rowsToPad = max - column.Length;
                        // A column with data repeats its last value. An empty column has no last
                        // value, so it gets empty entries instead.
                        if (column.Length != 0)
                        {
                            column.RepeatLastValue(rowsToPad);
                        }
                        else
                        {
                            for (int i = 0; i != rowsToPad; i++)
                            {
                                column.AddNothing();
                            }
                        }
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Gets the table structure and enumerates its columns.
    /// </summary>
    public Field[] GetFieldArray(bool skipEmptyColumns)
    {
        return EnumerateStructure(skipEmptyColumns, true).Select(a => a.field).ToArray();
    }

    public Tuple<string, DynamicProtoColumn.MappingTypeHint>[] GetTupleArray(bool skipEmptyColumns)
    {
        return EnumerateStructure(skipEmptyColumns, false).Select(a => Tuple.Create(a.columnName, a.typeHint)).ToArray();
    }

    /// <summary>
    /// Tells whether a column must be left out of the output structure
    /// </summary>
    private bool IsExcluded(string columnName, DynamicProtoColumn column, bool isFixed, HashSet<string> conformedColumnNames)
    {
        if (isFixed)
        {
            // Under a fixed schema, only names found in ConformedColumnNames, compared in lower
            // case, are kept.
            return !conformedColumnNames.Contains(columnName.ToLowerInvariant());
        }

        bool isRequired;
        // A column with no flag is always kept. A flagged column is kept only when it is required
        // and holds data.
        if (!m_columnsRequirements.TryGetValue(columnName, out isRequired))
        {
            return false;
        }

        if (isRequired && column.HasAnything)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Implements the algorithm prepares proto table content for writing to target
    /// </summary>
    /// <param name="skipEmptyColumns">true to skip columns of optional tables</param>
    /// <param name="fieldsRequested">false to omit the fields and return names and type hints only</param>
    private IEnumerable<ProtoColumnSpec> EnumerateStructure(bool skipEmptyColumns, bool fieldsRequested)
    {
        // Grouping and sizing need every column in the tree, so only the root can do this.
        if (m_parent != null) throw new Exception("This procedure must be called in the root-table");
        // Starts at the pass count and is raised to the longest column seen, including columns
        // that are skipped. Placeholder columns use this length.
        int maxLength = m_rowIndex;

        IEnumerable<(string Name, bool IsOptional, DynamicProtoColumn Column, DynamicProtoColumn.MappingTypeHint TypeHint)> EnumerateMappings(ColumnScope scope)
        {
            foreach (var pair in scope.m_columns)
            {
                // Measured before the optional skip, so skipped columns still count towards
                // maxLength.
                maxLength = Math.Max(maxLength, pair.Value.Length);
                if (scope.IsOptional() & skipEmptyColumns)
                    continue;
                yield return (pair.Key, scope.IsOptional(), pair.Value, pair.Value.TypeHint);
            }

            foreach (var mapping in scope.m_nestedTables.Values.SelectMany(EnumerateMappings))
            {
                yield return mapping;
            }
        }

        // Columns from the whole tree are grouped by exact name. The same name in several tables
        // becomes one group.
        var columnSnapshot = EnumerateMappings(this).GroupBy(a => a.Name).ToList();

        if (GetSchema().IsFixed)
        {
            // Under a fixed schema, names are matched case-insensitively. ToDictionary throws if
            // two collected names differ only in case.
            var columnSnapshot2 = columnSnapshot.ToDictionary(a => a.Key.ToLowerInvariant(), a => a);
            columnSnapshot.Clear();
            // The output order follows RequiredColumnNames. Blank names are dropped, and any
            // collected column not listed is left out.
            foreach (var column in GetSchema().RequiredColumnNames)
            {
                if (!string.IsNullOrWhiteSpace(column))
                {
                    if (!columnSnapshot2.TryGetValue(column.ToLowerInvariant(), out var value))
                    {
                        // A required column that was never filled still appears, as an empty
                        // column as long as the others.
                        var columnOfNothing = DynamicProtoColumn.CreateColumnOfNothing(column, maxLength);
                        columnSnapshot.Add(new Grouping<string, (string Name, bool IsOptional, DynamicProtoColumn Column, DynamicProtoColumn.MappingTypeHint TypeHint)>(
                            column,
                            new[] { (column, false, columnOfNothing, DynamicProtoColumn.MappingTypeHint.None) }));
                    }
                    else
                        columnSnapshot.Add(value);
                }
            }
        }

        foreach (var group in columnSnapshot)
        {
            var mappings = group.ToArray();

            // case 1: a single column with this name
            if (mappings.Length == 1)
            {
                foreach (var column in mappings)
                {
                    if (IsExcluded(column.Name, column.Column, GetSchema().IsFixed, GetSchema().ConformedColumnNames))
                        continue;
                    yield return new ProtoColumnSpec(fieldsRequested ? column.Column.ToField() : null, column.Name, column.TypeHint);
                }
            }
            else
            {
                // case 2: several columns share the name
                var requiredColumns = mappings.Where(a => !a.IsOptional).ToArray();
                var optionalColumns = mappings.Where(a => a.IsOptional).ToArray();
                // Two required columns with the same name cannot be told apart in the output, so
                // this is rejected.
                if (requiredColumns.Length > 1)
                    throw new Exception(
                        $"{requiredColumns.Length} columns which are flagged as being \"Required\"; {group.Key}. To fix the issue specify RequiredColumns property in DataDriver or confused: \"{Morph.DataDrivers.Common.Uri.QueryArg.TableName}\" table");

                foreach (var column in requiredColumns)
                {
                    if (IsExcluded(column.Name, column.Column, GetSchema().IsFixed, GetSchema().ConformedColumnNames))
                        continue;
                    yield return new ProtoColumnSpec(fieldsRequested ? column.Column.ToField() : null, column.Name, column.TypeHint);
                }

                for (int i = 0; i < optionalColumns.Length; i++)
                {
                    var field = optionalColumns[i].Column.ToField();
                    if (IsExcluded(group.Key, optionalColumns[i].Column, GetSchema().IsFixed, GetSchema().ConformedColumnNames))
                        continue;
                    // Duplicates are numbered from 2 in order, e.g. "Price #2", "Price #3". An
                    // excluded column still uses up its number.
                    var name = $"{group.Key} #{i + 2}";
                    yield return new ProtoColumnSpec(fieldsRequested ? new Field(name, field.Column, field.MetaColumn) : null, name, optionalColumns[i].TypeHint);
                }
            }
        }
    }
}
