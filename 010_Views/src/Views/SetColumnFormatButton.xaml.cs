/*
 * Shows and edits the format shared by a list of columns. OnLoaded sets a combo box from the
 * columns' current format. The selection handler writes the chosen format to every column, records
 * undo entries when any format differs, updates the grid and dependencies, refreshes related
 * charts, and saves. Columns must be set before the panel loads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using System.Windows.Controls;
using Morph.FSContracts;

namespace Views
{
    internal sealed partial class ColumnFormatPicker : ProjectPanelBase
    {
        #region Initialization methods

        /// <summary>
        /// May be null; OnLoaded treats null and empty alike and disables the box.
        /// </summary>
        private List<Column> _columns;

        public ColumnFormatPicker()
        {
            InitializeComponent();
        }

        public ColumnFormatPicker(List<Column> cols) : this()
        {
            SetColumns(cols);
        }

        public List<Column> GetColumns()
        {
            return _columns;
        }
        
        public void SetColumns(List<Column> cols)
        {
            _columns = cols;
        }

        public override void OnLoaded()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetColumns()))
            {
                FormatBox.IsEnabled = false;
                StatusText.Text = "Nothing selected";
            }
            else
            {
                FormatBox.IsEnabled = true;
                // Detaching before setting SelectedIndex keeps the programmatic selection from
                // firing the handler and saving. Detaching and reattaching at the end also avoids
                // a second subscription if OnLoaded runs again.
                FormatBox.SelectionChanged -= Combo_SelectionChanged;
                if (GetColumns().All(col => col.Format == GetColumns()[0].Format))
                {
                    // The combo's item index equals the enum's integer value, so a format whose
                    // value is 2 selects the third item.
                    FormatBox.SelectedIndex = (int) GetColumns()[0].Format;
                }
                else
                {
                    // Mixed formats show an empty selection.
                    FormatBox.SelectedIndex = -1;
                }
                if (GetColumns().Count == 1)
                {
                    StatusText.Text = "Format of " + GetColumns()[0].Name;
                }
                else
                {
                    StatusText.Text = "Format of selected";
                }
                FormatBox.SelectionChanged += Combo_SelectionChanged;
            }
        }

        #endregion
        
        private void Combo_SelectionChanged(object sender, ValueChangedEventArgs e)
        {
            // The cast relies on the combo items being in the enum's order.
            var format = (ColumnFormat) FormatBox.SelectedIndex;

            var anyDiff = GetColumns().Any(col => col.Format != format);
            // An undo step is recorded only if at least one column changes. It then holds one
            // change for every column, including those already at the new format.
            if (anyDiff)
            {
                var changes = new ChangeRecorder();

                foreach (var col in GetColumns())
                {
                    changes.Add(new CellChange(col, 
                                               "Column Format", 
                                               col.Format, 
                                               format));
                }

                GetProjectHost().OnCompletedActionWithUndo(new ChartUndoCommand(GetProjectHost(), changes, null));
            }
            GetColumns().ForEach(col => col.Format = format);

            GetProjectHost().GetSheetGrid().UpdateGrid(true);
            GetProjectHost().GetApplicationDataTable().UpdateDependencies();
                                      
            // Charts are looked up only by the first column's table.
            var fsmChangedTables = GetProjectHost().GetChartSettings(GetColumns()[0].Table);
            var columnNames = GetColumns().Select(col => col.Name).ToArray();
               
            foreach (var fsmChangedTable in fsmChangedTables)
            {
                var anyRelationToColumn = false;
                // Only the first series and first category of each chart are checked. A chart
                // without chart element data is never refreshed.
                if (fsmChangedTable.GetActionState().HasChartElementData())
                {
                    if (fsmChangedTable.GetActionState().GetChartElementData().GetChartData().Any())
                    {
                        var series = (Series)fsmChangedTable.GetActionState().GetChartElementData().GetChartData()[0].GetSeries();
                        if (columnNames.Contains(series.ColumnName))
                        {
                            anyRelationToColumn = true;
                        }
                    }
                    
                    if (!anyRelationToColumn && fsmChangedTable.GetChart().Categories.Any())
                    {
                        var category = fsmChangedTable.GetChart().Categories[0];
                        if (columnNames.Contains(category.ColumnName))
                        {
                            anyRelationToColumn = true;
                        }
                    }
                }
                if (anyRelationToColumn)
                {
                    fsmChangedTable.Refresh();
                }
            }


            // Saves on every selection change, even when no format changed.
            GetProjectHost().Save();
        }
    }
}
