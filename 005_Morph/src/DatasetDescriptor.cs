/*
 * Holds a dataset's name, column metadata and row count; name and columns are fixed after
 * construction, while the row count can be changed later. FromPowerBi checks its three arguments,
 * turns each Power BI column into metadata that carries the dataset field of the same name and the
 * column's type, and takes the row count from the dataset's Length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Morph.DataDrivers.PowerBi.Model;
using Morph.FSContracts;

/// <summary>
/// Describes a dataset by its name, columns and row count
/// </summary>
internal sealed class DatasetDescriptor {

    private readonly string name;

    private int rowCount;

    private readonly ColumnMetadata[] columns = new ColumnMetadata[0];

    public DatasetDescriptor(string name, ColumnMetadata[] columns, int rowCount) {
        this.name = name ?? throw new ArgumentNullException(nameof(name));
        this.columns = columns ?? throw new ArgumentNullException(nameof(columns));
        SetRowCount(rowCount);
    }

    public string GetName() {
        return name;
    }

    public ColumnMetadata[] GetColumns() {
        return columns;
    }

    public int GetRowCount() {
        return rowCount;
    }

    public void SetRowCount(int rowCount) {
        this.rowCount = rowCount;
    }

    /// <summary>
    /// Creates a descriptor from Power BI columns and the imported dataset
    /// </summary>
    public static DatasetDescriptor FromPowerBi(string name, IEnumerable<PowerBiColumn> columns, Dataset dataset) {
        if (name == null)
            throw new ArgumentNullException(nameof(name));
        if (columns == null)
            throw new ArgumentNullException(nameof(columns));
        if (dataset == null)
            throw new ArgumentNullException(nameof(dataset));

        // The columns are read once here into an array, in the order the enumerable yields them.
        return new DatasetDescriptor(name, columns.Select(column => BuildColumn(column, dataset)).ToArray(), dataset.Length);
    }

    private static ColumnMetadata BuildColumn(PowerBiColumn column, Dataset dataset) {
        ColumnMetadata metadata = new ColumnMetadata();
        // The column's data is the dataset field looked up by the Power BI column's name.
        metadata.SetColumn(dataset.GetField(column.Name));
        metadata.SetColumnType(column.ColumnType);
        metadata.SetName(column.Name);
        metadata.SetFormat(column.Name);
        return metadata;
    }
}
