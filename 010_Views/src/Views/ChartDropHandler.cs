using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Morph.Controls.DataGrid;
using Morph.CSContracts.Charting;

namespace Views;

/// <summary>Accepts series, categories and columns dropped onto a chart editor.</summary>
internal sealed class ChartDropHandler : ObjectWrapPanel
{
    /// <summary>Gets the chart editor that receives the dropped items.</summary>
    private ChartEditorPanel GetChartEditor() => GetDropTarget() as ChartEditorPanel;

    /// <summary>Determines the drop effect for the dragged item.</summary>
    /// <param name="item">The dragged item.</param>
    protected override DragDropEffects GetDropEffects(object item)
    {
        if (item is Category)
        {
            // Without Ctrl a category is moved (converted to a series); with Ctrl it is copied as
            // a new series.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return DragDropEffects.Move;
            return DragDropEffects.Copy;
        }

        // Column lists that fail validation are refused here, so the cursor shows no drop.
        if (item is List<DataGridColumn> columns && !ValidateColumns(columns))
            return DragDropEffects.None;
        return base.GetDropEffects(item);
    }

    /// <summary>Handles an item dropped at the given position.</summary>
    /// <param name="item">The dropped item.</param>
    /// <param name="index">The position of the drop.</param>
    /// <param name="dropAfter">Whether the item was dropped after the position.</param>
    /// <param name="copy">Whether the item is copied instead of moved.</param>
    protected override void OnItemDropped(object item, int index, bool dropAfter, bool copy)
    {
        if (item is Series series)
        {
            // Series add 1 when dropped after, like the other item kinds. The series is taken out
            // of its old position first, so a series moved forward goes one slot less: dropping
            // before position 3 moves the series from 0 to 2, and from 5 to 3.
            int newIndex = dropAfter ? index + 1 : index;
            int oldIndex = GetChartEditor().GetChart().Series.IndexOf(series);
            if (oldIndex != -1 && oldIndex < newIndex)
                newIndex--;
            GetChartEditor().MoveSeries(series, newIndex);
            return;
        }

        if (item is Category category)
        {
            if (dropAfter)
                index++;
            if (copy)
            {
                GetChartEditor().AddSeries(new Series(category.ColumnName), index);
                return;
            }

            GetChartEditor().ConvertCategoryToSeries(index);
            return;
        }

        if (item is List<DataGridColumn> columns)
        {
            // Checked again because the drop can arrive without GetDropEffects having refused it.
            if (!ValidateColumns(columns))
                return;
            var newSeries = columns.Select(column => new Series(column.Name)).ToList();
            if (dropAfter)
                index++;
            GetChartEditor().AddSeriesRange(newSeries, index, columns);
            return;
        }

        // Other item types are ignored.
        if (item is FilterColumn filterColumn)
        {
            if (dropAfter)
                index++;
            GetChartEditor().AddSeries(new Series(filterColumn.ColumnName), index);
        }
    }
}
