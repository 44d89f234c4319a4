/*
 * Handles drag and drop of chart series and data grid columns onto the ColumnDragContext returned
 * by GetOwner. GetDropEffect decides during the drag whether a payload may land and whether it
 * moves or copies. ApplyDrop then adds or removes series on that context. For column-list and br
 * payloads it also passes the target series category to OnSeriesDataSetChanged. Drops onto child
 * elements are turned off.
 */
using Microsoft.Win32;
using Morph.Charting;
using Morph.Charting.Controls.PropertyPanel;
using Morph.Charting.Framework.Controls;
using Morph.Charting.Legacy.DataModel;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Data;
using Morph.Wpf.Common.Classes;
using Morph.Wpf.Common.Classes.Export;
using Morph.Wpf.Common.Controls;
using Morph.Wpf.Common.Controls.Ribbon;
using Morph.Wpf.Common.Helpers;
using Morph.Wpf.Common.Modules;
using Series = Morph.CSContracts.Charting.Series;
using Morph.Wpf.Common.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ActionViews
{
    internal sealed class ColumnDropHandler : DropHandlerBase
    {
        public ColumnDropHandler() { }

        private ColumnDragContext GetContext() => GetOwner() as ColumnDragContext;

        protected override bool AllowsChildDrop => false;

        /// <summary>
        /// Series payloads get their effect here, column lists that fail validation are refused,
        /// and anything else falls through to the base rules.
        /// </summary>
        protected override DragDropEffects GetDropEffect(object data)
        {
            if (data is Series series)
            {
                // A series without a column name cannot be placed, so the drop is refused.
                if (string.IsNullOrWhiteSpace(series.ColumnName)) return DragDropEffects.None;
                var modifiers = Keyboard.Modifiers;
                // Holding Ctrl copies the series, and any other modifier state, including none,
                // moves it.
                if ((modifiers & ModifierKeys.Control) != ModifierKeys.Control) return DragDropEffects.Move; else return DragDropEffects.Copy;
            }
            if (data is List<Morph.Controls.DataGrid.DataGridColumn> cols &&
                !OnValidateDataGridColumns(cols))
                return DragDropEffects.None;
            return base.GetDropEffect(data);
        }

        protected override void ApplyDrop(object data, int index, bool isCopy, bool isRemove)
        {
            if (data is Series series)
            {
                // isRemove takes the series out of the context by its column name, and otherwise
                // the whole series is added; no category notification follows in either case.
                if (isRemove)
                    GetContext().RemoveSeries(series.ColumnName, null);
                else
                    GetContext().AddSeries(series);
                return;
            }
            if (data is List<Morph.Controls.DataGrid.DataGridColumn> columns)
            {
                // Only a single column is applied, so dropping two or more columns does nothing.
                if (columns.Count != 1) return;
                if (!OnValidateDataGridColumns(columns)) return;
                GetContext().RemoveSeries(columns[0].Name, columns);
                // The category is read from the target series after the removal has run.
                OnSeriesDataSetChanged(GetContext().GetTargetSeries().Category);
                return;
            }
            if (data is br droppedSeries)
            {
                GetContext().RemoveSeries(droppedSeries.ColumnName, null);
                OnSeriesDataSetChanged(GetContext().GetTargetSeries().Category);
                return;
            }
        }
    }
}
