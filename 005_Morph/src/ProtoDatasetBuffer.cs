/// <summary>
/// Collects rows of string cells into per-column buffers whose processor parses text using the
/// given culture and decimal separator. Two methods add rows: one maps cells by explicit index, the
/// other by position. Each increments WriteCount once per row added.
/// </summary>
internal sealed class ProtoDatasetBuffer : BufferedColumnSet {
    /// <summary>
    /// Creates columnCount columns, each with an empty name.
    /// </summary>
    public ProtoDatasetBuffer(int columnCount, System.Globalization.CultureInfo culture, char decimalSeparator) : this(System.Linq.Enumerable.Repeat<string>("", columnCount), culture, decimalSeparator) {
    }
    public ProtoDatasetBuffer(System.Collections.Generic.IEnumerable<string> columnNames, System.Globalization.CultureInfo culture, char decimalSeparator) : base(columnNames, Morph.DataDrivers.Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithParseTextProcessor(culture, decimalSeparator)) {
    }
    /// <summary>
    /// Column i receives values[columnIndices[i]]. For example, with indices [2, 0] and values
    /// ["a", "b"], column 0 gets null because index 2 is past the end, and column 1 gets "a".
    /// </summary>
    public void AddRowByIndexes(System.Collections.Generic.List<string> values, int[] columnIndices) {
        if (columnIndices.Length != Columns.Length) {
            throw new System.ArgumentException("Destination column indices must have the same length as protocolumns", "columnIndices");
        }
        for (int i = 0; i < Columns.Length; i++) {
            int index = columnIndices[i];
            string value = index < values.Count ? values[index] : null;
            Columns[i].AddCustom(value);
        }
        WriteCount++;
    }
    /// <summary>
    /// When extendColumns is false, cells beyond the existing column count are dropped. Columns
    /// with no matching cell get AddNothing, unlike AddRowByIndexes, which passes null to
    /// AddCustom.
    /// </summary>
    public void AddRowWithFlag(System.Collections.Generic.List<string> values, bool extendColumns) {
        if (extendColumns) {
            EnsureColumns(values.Count);
        }
        for (int i = 0; i < Columns.Length; i++) {
            if (i < values.Count) {
                Columns[i].AddCustom(values[i]);
            } else {
                Columns[i].AddNothing();
            }
        }
        WriteCount++;
    }
}
