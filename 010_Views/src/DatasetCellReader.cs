/*
 * Reads the cells of one named dataset column as display text. The constructor finds the column's
 * index among the field names, reads the row count once, and takes the column's number format when
 * the index is in range. GetCellText then formats number cells with that format and uses the
 * cell's ToString for any other kind.
 */
using System;
using System.Linq;
using System.Windows;

using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

#nullable enable
internal sealed class DatasetCellReader
{
    public DatasetCellReader(IDataset dataSource, string column)
    {
        mDataset = dataSource;
        mColumn = column;
        // IndexOf gives -1 for an absent name, which makes GetCellText return empty strings.
        mColumnIndex = mDataset.FieldNames.ToList().IndexOf(mColumn);
        SetRowCount(mDataset.Length);

        // The column index is compared against the field count, so the format
        // is read only for a known column.
        if (NumberUtil.IsBetween(mColumnIndex, 0, mDataset.FieldNames.Count() - 1, true, true))
        {
            mFormat = mDataset.Fields[mColumnIndex].MetaColumn.Format;
        }
    }

    public int GetRowCount() { return mRowCount; }
    private void SetRowCount(int value) { mRowCount = value; }


    public string GetCellText(int row)
    {
        if ((mDataset == null) || string.IsNullOrEmpty(mColumn) || (mColumnIndex < 0))
        {
            return string.Empty;
        }

        // RefCell takes the column index first, then the row.
        Cell rc = mDataset.RefCell(mColumnIndex, row);
        if (rc is Cell.Number number)
        {
            return ContractsUtil.FormatNumber(number.Item, mFormat, null);
        }

        // Cells that are not numbers ignore the column format.
        return rc.ToString();
    }

    private int mRowCount;
    private readonly int mColumnIndex;

    private readonly string mColumn = string.Empty;
    private readonly IDataset? mDataset;
    private readonly ColumnFormat mFormat;
}
