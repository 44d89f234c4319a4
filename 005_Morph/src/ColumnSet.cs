using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;

/// <summary>
/// Controls the process of creating columns by using IProtoColumns.
/// </summary>
internal sealed class ColumnSet
{
    /// <summary>
    /// Every column holds rowCount cells; each add method pads with nothing so the columns stay the
    /// same length.
    /// </summary>
    private IProtoColumn[] columns;
    private int rowCount;
    /// <summary>
    /// Creates a group of new proto columns, one for each given name.
    /// </summary>
    /// <param name="names">The names of the new columns</param>
    public ColumnSet(IEnumerable<string> names)
    {
        // Names map one-to-one to columns in order; an empty sequence gives zero columns.
        columns = names.Select(CreateNamedColumn).ToArray();
    }

    /// <summary>
    /// Returns the number of columns this structure has.
    /// </summary>
    /// <returns>The number</returns>
    public int GetColumnCount()
    {
        return columns.Length;
    }

    /// <summary>
    /// Helper function to create a new proto column with the given name.
    /// </summary>
    /// <param name="name">The name to give it</param>
    /// <returns>New proto column</returns>
    private IProtoColumn CreateColumn(string name)
    {
        return new ProtoColumn(name);
    }

    /// <summary>
    /// Adds the specified number of columns at the end. The new empty
    /// cells are all Nothing.
    /// </summary>
    /// <param name="numberOfColumnsToAdd">The number of columns to add specified by the
    /// calling function. Only positive counts are allowed.</param>
    /// <exception cref="ArgumentOutOfRangeException">If numberOfColumnsToAdd is negative.</exception>
    public void AddColumns(int numberOfColumnsToAdd)
    {
        InsertColumns(numberOfColumnsToAdd, columns.Length);
    }

    /// <summary>
    /// Inserts the specified number of columns. The new empty
    /// cells are all Nothing.
    /// </summary>
    /// <param name="numberOfColumnsToAdd">The number of columns to add specified by the
    /// calling function. Only positive counts are allowed.</param>
    /// <param name="insertAtIndex">The index, zero-based, in which to insert the
    /// new column or columns at. Must be positive and can't be beyond existing end-of-array.</param>
    /// <exception cref="ArgumentOutOfRangeException">If numberOfColumnsToAdd is negative, or
    /// insertAtIndex is negative, or if insertAtIndex is greater than the current column length.</exception>
    public void InsertColumns(int numberOfColumnsToAdd, int insertAtIndex)
    {
        if (numberOfColumnsToAdd < 0)
            throw new ArgumentOutOfRangeException(nameof(numberOfColumnsToAdd), nameof(numberOfColumnsToAdd) + " cannot be negative");

        if (insertAtIndex < 0 || insertAtIndex > columns.Length)
            throw new ArgumentOutOfRangeException(nameof(insertAtIndex), nameof(insertAtIndex) + " must be between zero and the current length of the array");

        if (numberOfColumnsToAdd == 0)
            return; // nothing to do

        // Copy everything over: less elegant, but saves on puzzling out whether inserting in the 
        //  middle of the array works
        IProtoColumn[] colStructures = new IProtoColumn[columns.Length + numberOfColumnsToAdd];
        // Columns before insertAtIndex keep their places; later ones shift right by
        // numberOfColumnsToAdd.
        Array.Copy(columns, 0, colStructures, 0, insertAtIndex);
        Array.Copy(columns, insertAtIndex, colStructures, insertAtIndex + numberOfColumnsToAdd, columns.Length - insertAtIndex);
        // And now add the new columns
        for (int i = 0; i < numberOfColumnsToAdd; i++)
        {
            IProtoColumn newColumn = CreateColumn(String.Empty);
            // Set the added columns to have the correct number of nothings
            newColumn.Offset(rowCount);
            colStructures[insertAtIndex + i] = newColumn;
        }

        // Now set the internal array to the new number
        columns = colStructures;
    }

    /// <summary>
    /// Adds more columns if needed to make the total column count match the desired count. If the
    /// current column count already exceeds the desired, we do nothing (never shrink the array).
    /// </summary>
    /// <param name="desiredColumns">The desired. Must be a positive count.</param>
    private void EnsureColumnCount(int desiredColumns)
    {
        // Never shrinks; a smaller desired count leaves the columns as they are.
        if (desiredColumns > columns.Length)
            AddColumns(desiredColumns - columns.Length);
    }

    ///<summary>
    /// Add and object to schema.
    /// </summary>
    ///<param name="data">Array of objects with incoming data</param>
    /// <param name="padWithNothings">Whether the whole incoming list is consumed; if not, only as many items
    /// as there are columns are consumed.</param>
    /// <param name="expandIfNeeded">Passed on to each column when adding an object.</param>
    /// <param name="consolidateExcel">Passed on to each column when adding an object.</param>
    public void AddObjectRow(IList<object> data, bool padWithNothings, bool expandIfNeeded, bool consolidateExcel)
    {
        // With padding, every data item sets the range end, growing columns to fit; otherwise only
        // the first columns.Length items are used.
        int stopByIdx = padWithNothings ? data.Count - 1 : columns.Length - 1;
        AddObjectRange(data, 0, stopByIdx, expandIfNeeded, consolidateExcel);
    }

    ///<summary>
    /// Add and object to schema.
    /// </summary>
    ///<param name="data">Array of objects with incoming data</param>
    ///<param name="startingWith">Index, zero-based, to start consuming the data: for the first item of the data, use zero.</param>
    ///<param name="stopBy">Index, zero-based, to stop consuming the data: for the last item of the data, use data-length minus one.</param>
    /// <param name="expandIfNeeded">Passed on to each column when adding an object.</param>
    /// <param name="consolidateExcel">Passed on to each column when adding an object.</param>
    public void AddObjectRange(IList<object> data, int startingWith, int stopBy, bool expandIfNeeded, bool consolidateExcel)
    {
        // Example: startingWith 2 and stopBy 5 need 4 columns, so column 0 reads data[2] and
        // column 3 reads data[5].
        int desiredColumns = stopBy - startingWith + 1;
        EnsureColumnCount(desiredColumns);
        // We add to ALL columns, even those who are beyond the incoming list element count (we pad
        // with Nothing as needed)
        for (int i = 0; i < columns.Length; i++)
        {
            int thingIdx = startingWith + i;
            // The lower bound always holds, since i is never negative; only stopBy limits which
            // columns read data.
            if (thingIdx >= startingWith && thingIdx <= stopBy)
            {
                // A stopBy past the end of the data gives nothings instead of an index error.
                if (thingIdx < data.Count)
                    // Add as usual
                    columns[i].AddObject(data[thingIdx], expandIfNeeded, consolidateExcel, DateTimeOffsetConversionMode.Default);
                else
                    // Specialized call to force structure to adopt count: incoming data item at index was Nothing
                    columns[i].AddNothing();
            }
            else
            {
                columns[i].AddNothing();
            }
        }

        // Update our internal count
        rowCount++;
    }

    ///<summary>
    /// Add and object to schema.
    /// </summary>
    ///<param name="data">Array of objects with incoming data</param>
    ///<param name="readIndexes">For each column, the index of the incoming item to read</param>
    /// <param name="expandIfNeeded">Passed on to each column when adding an object.</param>
    /// <param name="consolidateExcel">Passed on to each column when adding an object.</param>
    public void AddObjectsByIndex(IList<object> data, int[] readIndexes, bool expandIfNeeded, bool consolidateExcel)
    {
        // Grows to one column per read index; any extra columns just get nothing.
        EnsureColumnCount(readIndexes.Length);
        for (int i = 0; i < columns.Length; i++)
        {
            if (i < readIndexes.Length)
            {
                int ri = readIndexes[i];// read index
                // A read index past the data gives nothing; a negative index is not checked and
                // would throw.
                if (ri < data.Count)
                {
                    // Add as usual
                    columns[i].AddObject(data[ri], expandIfNeeded, consolidateExcel, DateTimeOffsetConversionMode.Default);
                }
                else
                {
                    // Specialized call to force structure to adopt count: incoming data item at index was Nothing
                    columns[i].AddNothing();
                }
            }
            else
            {
                columns[i].AddNothing();
            }
        }

        // Update our internal count
        rowCount++;
    }


    /// <summary>
    /// Adds to the schema from a list of strings, each column parsing its string.
    /// </summary>
    /// <param name="data">The incoming strings</param>
    /// <param name="expandIfNeeded">Whether to add columns when there are more strings than columns</param>
    /// <param name="cultInfo">Culture to interpret the decimal marker in numerical strings</param>
    /// <param name="separator">Separator passed on to the parser</param>
    public void AddParsedRow(List<string> data, bool expandIfNeeded, System.Globalization.CultureInfo cultInfo, char separator)
    {
        // Without expansion, strings beyond the column count are dropped.
        if (expandIfNeeded)
            EnsureColumnCount(data.Count);
        
        for (int i = 0; i < columns.Length; i++)
        {
            if (i < data.Count)
            {
                // Parse as usual
                columns[i].AddParse(data[i], cultInfo, separator);
            }
            else
            {
                // Add nothing to force of count of column
                columns[i].AddNothing();
            }
        }

        // Update our internal count
        rowCount++;
    }

    public void AddParsedByIndex(List<string> data, int[] indexList, System.Globalization.CultureInfo cultInfo, char separator)
    {
        // Needs exactly one index per column, since this method never grows the column set.
        if (indexList.Length != columns.Length)
        {
            throw new ArgumentException("Sized index list & Column count missmatch", nameof(indexList));
        }
        for (int i = 0; i < columns.Length; i++)
        {
            int foundIndex = indexList[i];
            // A missing index passes null to the parser rather than skipping the cell.
            string foundString = (foundIndex < data.Count) ? data[foundIndex] : null;
            columns[i].AddParse(foundString, cultInfo, separator);
        }

        // Update our internal count
        rowCount++;
    }

    public void AddMappedRow<T>(IList<T> incomingData, Action<T, int, IProtoColumn> action, bool expandIfNeeded)
    {
        if (expandIfNeeded)
            EnsureColumnCount(incomingData.Count);
        for (int i = 0; i < columns.Length; i++)
        {
            if (i < incomingData.Count)
            {
                // The callback must add exactly one cell to the column, or that column falls out
                // of step with rowCount.
                action(incomingData[i], i, columns[i]);
            }
            else
            {
                // Add nothing to force of count of column
                columns[i].AddNothing();
            }
        }

        // Update our internal count
        rowCount++;
    }

    // Custom col index and callback function
    public void AddMappedByIndex<T>(IList<T> incomingData, Action<T, int, IProtoColumn> action, int[] columnIndxList)
    {
        if (columnIndxList.Length != columns.Length)
        {
            throw new ArgumentException("Sized index list & Column count missmatch", nameof(columnIndxList));
        }

        for (int i = 0; i < columns.Length; i++)
        {
            int dataIndex = columnIndxList[i];
            // A missing index passes default(T), so the callback must handle null or zero values.
            T element = (dataIndex < incomingData.Count) ? incomingData[dataIndex] : default(T);
            action(element, i, columns[i]);
        }

        // Update our internal count
        rowCount++;
    }

    /// <summary>
    /// Adds nothing to all columns in the structure, preserving the count parity.
    /// </summary>
    public void AddEmptyRow()
    {
        for (int i = 0; i < columns.Length; i++)
        {
            columns[i].AddNothing();
        }

        // Update our internal count
        rowCount++;
    }

    /// <summary>
    /// Transforms the internal variables of this structure into a fully realized Data Set Field array.
    /// </summary>
    /// <returns>An array of fields ready to use to add to Data Set</returns>
    public Field[] ToFields(System.Threading.CancellationToken cancellationToken)
    {
        Field[] fields = new Field[columns.Length];

        System.Threading.Tasks.ParallelOptions parOpts = new System.Threading.Tasks.ParallelOptions { CancellationToken = cancellationToken };
        // Columns convert in parallel, each writing only its own slot; cancelling throws
        // OperationCanceledException.
        System.Threading.Tasks.Parallel.For(0, columns.Length, parOpts, (i) => fields[i] = columns[i].ToField());

        return fields;
    }


    /// <summary>
    /// Helper function to create a new proto column with the given name.
    /// </summary>
    /// <param name="name">The name to give it</param>
    /// <returns>New proto column</returns>
    private IProtoColumn CreateNamedColumn(string name)
    {
        return CreateColumn(name);
    }
}
