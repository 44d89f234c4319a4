/*
 * Keeps or removes a number of rows at the top or bottom of a table by turning the action's
 * settings into a first and last row index for keepRows.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

internal static class TrimTableActions
{
    internal static Field[] TrimTable(Model model, TrimTableAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int totalRows = properties.Item3;
        Field[] fields = properties.Item2;

        int count = action.RowCount.GetIntValue(model.Parameters, action.FirstInput).Value;
        bool removeRows = action.RemoveRows;
        bool fromBottom = action.ProcessBottomRows;

        if (count < 0)
        {
            throw new Exception(StringLookup.LookupString(-1667727415));
        }

        // A count that covers the whole table returns the fields as they are, or passes them to
        // trim when rows are being removed.
        if (count >= totalRows)
        {
            return removeRows ? DatasetModule.trim(fields) : fields;
        }

        // With 10 rows and a count of 3: removing from the bottom keeps 0..6, removing from the
        // top keeps 3..9, keeping the bottom keeps 7..9, and keeping the top keeps 0..2.
        int first;
        int last;
        if (removeRows)
        {
            if (fromBottom)
            {
                first = 0;
                last = totalRows - 1 - count;
            }
            else
            {
                first = count;
                last = totalRows - 1;
            }
        }
        else
        {
            if (fromBottom)
            {
                first = totalRows - count;
                last = totalRows - 1;
            }
            else
            {
                first = 0;
                last = count - 1;
            }
        }

        return DatasetModule.keepRows(first, last, fields);
    }
}
