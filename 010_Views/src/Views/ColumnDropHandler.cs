/*
 * Picks the drag-and-drop effect for values dragged onto a cross table: a column list, a filter
 * column or a typed column binding is refused with None when a column name is already among the
 * table's rows, and a column list is also refused when it fails validation; everything else is
 * accepted as Copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common;

namespace Views {
/// <summary>
/// Decides which dragged columns may be dropped; columns already used as rows are refused.
/// </summary>
internal sealed class ColumnDropHandler : ColumnListNotifier {
public ColumnDropHandler() {
}

/// <inheritdoc />
protected override System.Windows.DragDropEffects GetDropEffects(object value) {
var row = value as List<DataGridColumn>;
// A list is refused as a whole when any single column in it is already a row.
if (row != null) {
    if (!ValidateColumns(row)) {
        return DragDropEffects.None;
    }
    if (row.Any(IsRowColumn)) {
        return DragDropEffects.None;
    }
} else {
    var column = value as FilterColumn;
    if (column != null) {
        if (GetCrossTable().Rows.Contains(column.ColumnName)) {
            return DragDropEffects.None;
        }
    } else {
        var getter = value as ColumnBinding;
        // A binding whose data type is None skips the row check and falls through to Copy.
        if (getter != null && getter.GetDataType() != ColumnDataType.None) {
            if (GetCrossTable().Rows.Contains(getter.ColumnName)) {
                return DragDropEffects.None;
            }
        }
    }
}
// Values of any other type reach this line unchecked and are accepted too.
return DragDropEffects.Copy;
}

private bool IsRowColumn(DataGridColumn b) {
return GetCrossTable().Rows.Contains(b.Name);
}
}
}
