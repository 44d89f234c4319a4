/*
 * Edits a cross table's row fields, column fields, totals, sorting and metrics through a tabbed
 * form. LoadFromTable copies the table's values into the controls while the change watcher is
 * unbound. After that, every control edit runs OnAnyChanged, which calls ReportChanges to compare
 * controls with the table and enables or disables the apply state. ApplyButton_Click calls
 * ValidateEntries, then ApplyChanges to write the controls back, then LoadFromTable again so the
 * form matches the stored table. ReportChanges and ApplyChanges compare and write the same fields
 * under the same sort conditions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.CrossTables;
using CrossTable = Morph.CSContracts.CrossTables.CrossTableCore;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CrossTableEditor.xaml
    /// </summary>
    internal sealed partial class CrossTableEditor : EditorViewBase
    {
        private CrossTable crossTable_;
        private MetaDataset metaDataset_;
        /// <summary>
        /// True while LoadFromTable fills the controls. During that time ReportChanges reports
        /// nothing.
        /// </summary>
        private bool isInitializing_;

        public CrossTableEditor(CrossTable e, MetaDataset s)
        {
            InitializeComponent();

            SetCrossTable(e);
            metaDataset_ = s;
            LoadFromTable();
        }

        public CrossTable GetCrossTable() => crossTable_;

        private void SetCrossTable(CrossTable e)
        {
            crossTable_ = e;
        }

        public override bool SupportsUndo() => false;

        public void LoadFromTable()
        {
            // Unbinding first keeps the programmatic Set calls below from firing OnAnyChanged for
            // each field.
            CollectionEvents.IsChangedUnbind(new TabControl[] { tabControl }, OnAnyChanged, Array.Empty<string>());

            isInitializing_ = true;

            // Rows.

            rowSelector.SetMetaDataset(metaDataset_);
            // The selectors receive the result of Clone() rather than the table's own collection.
            // Edits are then compared against the table in ReportChanges and written back only by
            // ApplyChanges.
            SetRows(GetCrossTable().Rows.Clone());
            SetAddRowTotals(GetCrossTable().AddRowWithColumnTotals);
            SetSortRows(GetCrossTable().SortRows);

            // The sort-column choices are the dataset's field names, with the table's current sort
            // column selected.
            rowsSortColumnCombo.Initialize(metaDataset_.Dataset.FieldNames, GetCrossTable().RowsSortColumn, false);
            SetRowsSortAggregation(GetCrossTable().RowsSortAggregation);
            SetRowsSortOrder(GetCrossTable().RowsSortOrder);

            // Columns.

            columnSelector.SetMetaDataset(metaDataset_);
            SetColumns(GetCrossTable().Columns.Clone());
            SetAddColumnTotals(GetCrossTable().AddColumnWithRowTotals);
            SetSortColumns(GetCrossTable().SortColumns);
            SetColumnsSortOrder(GetCrossTable().ColumnsSortOrder);

            // Metrics.

            metricSelector.SetDataset(metaDataset_);
            SetMetrics(GetCrossTable().Metrics.Clone());

            isInitializing_ = false;


            // Row and column sort controls start visible or hidden according to the loaded check
            // states.
            UpdateVisibilityState();

            // A freshly loaded form matches the table, so nothing is pending to apply.
            IsApplyButtonEnabled = false;

            // Rebinding last means only user edits made after loading reach OnAnyChanged.
            CollectionEvents.IsChangedBind(new TabControl[] { tabControl }, OnAnyChanged, Array.Empty<string>());
        }

        public void ReportChanges(ChangeLog vcc)
        {
            if (isInitializing_)
            {
                return;
            }

            if (!GetRows().SequenceEqual(GetCrossTable().Rows))
            {
                vcc.Change(Res.CrossTableEditorRowsMsg, GetCrossTable().Rows, GetRows());
            }

            if (GetAddRowTotals() != GetCrossTable().AddRowWithColumnTotals)
            {
                vcc.Change(Res.CrossTableEditorAddRowWithColumnTotalsMsg, GetCrossTable().AddRowWithColumnTotals, GetAddRowTotals());
            }

            if (GetSortRows() != GetCrossTable().SortRows)
            {
                vcc.Change(Res.CrossTableEditorSortRowsMsg, GetCrossTable().SortRows, GetSortRows());
            }

            // The sort column, aggregation and order are compared only while row sorting is
            // checked. ApplyChanges writes them only in that case too, so hidden values never
            // count as changes.
            if (GetSortRows())
            {
                if (GetRowsSortColumn() != GetCrossTable().RowsSortColumn)
                {
                    vcc.Change(Res.CrossTableEditorRowsSortColumnMsg, GetCrossTable().RowsSortColumn, GetRowsSortColumn());
                }

                if (GetRowsSortAggregation() != GetCrossTable().RowsSortAggregation)
                {
                    vcc.Change(Res.CrossTableEditorRowsSortAggregationMsg, GetCrossTable().RowsSortAggregation, GetRowsSortAggregation());
                }


                if (GetRowsSortOrder() != GetCrossTable().RowsSortOrder)
                {
                    vcc.Change(Res.CrossTableEditorRowsSortOrderMsg, GetCrossTable().RowsSortOrder, GetRowsSortOrder());
                }
            }


            // Columns.

            if (!GetColumns().SequenceEqual(GetCrossTable().Columns))
            {
                vcc.Change(Res.CrossTableEditorColumnsMsg, GetCrossTable().Columns, GetColumns());
            }

            if (GetAddColumnTotals() != GetCrossTable().AddColumnWithRowTotals)
            {
                vcc.Change(Res.CrossTableEditorAddColumnWithRowTotalsMsg, GetCrossTable().AddColumnWithRowTotals, GetAddColumnTotals());
            }

            if (GetSortColumns() != GetCrossTable().SortColumns)
            {
                vcc.Change(Res.CrossTableEditorSortColumnsMsg, GetCrossTable().SortColumns, GetSortColumns());
            }

            // The column sort order is compared only while column sorting is checked, matching
            // ApplyChanges.
            if (GetSortColumns() && GetColumnsSortOrder() != GetCrossTable().ColumnsSortOrder)
            {
                vcc.Change(Res.CrossTableEditorColumnsSortOrderMsg, GetCrossTable().ColumnsSortOrder, GetColumnsSortOrder());
            }


            // Metrics.

            if (!GetMetrics().SequenceEqual(GetCrossTable().Metrics, new CrossTableMetricComparer()))
            {
                vcc.Change(Res.CrossTableEditorMetricsMsg, GetCrossTable().Metrics, GetMetrics());
            }
        }

        public bool ValidateEntries()
        {
            // The selectors are checked in tab order. Each receives the action that brings its own
            // tab forward, and the first failure returns false without checking the later tabs.
            if (!rowSelector.Validate(SelectGeneralTab))
            {
                return false;
            }

            if (!columnSelector.Validate(SelectColumnsTab))
            {
                return false;
            }

            if (!metricSelector.Validate(SelectMetricsTab))
            {
                return false;
            }
        
            return
                true;
        }

        public override bool ApplyChanges()
        {
            GetCrossTable().Rows = GetRows();
            GetCrossTable().AddRowWithColumnTotals = GetAddRowTotals();
            GetCrossTable().SortRows = GetSortRows();

            // When sorting is off, the stored sort column, aggregation and order are kept as they
            // were instead of being overwritten.
            if (GetCrossTable().SortRows)
            {
                GetCrossTable().RowsSortColumn = GetRowsSortColumn();
                GetCrossTable().RowsSortAggregation = GetRowsSortAggregation();
                GetCrossTable().RowsSortOrder = GetRowsSortOrder();
            }


            GetCrossTable().Columns = GetColumns();
            GetCrossTable().AddColumnWithRowTotals = GetAddColumnTotals();
            GetCrossTable().SortColumns = GetSortColumns();

            if (GetCrossTable().SortColumns)
            {
                GetCrossTable().ColumnsSortOrder = GetColumnsSortOrder();
            }


            GetCrossTable().Metrics = GetMetrics();
            // Resets the metric selection to the first entry, since the metric list may have been
            // replaced.
            GetCrossTable().SelectedMetricIndex = 0;

            return
                true;
        }

        public override void RefreshView()
        {
            LoadFromTable();
        }

        private void SelectGeneralTab()
        {
            tabControl.SelectedItem = generalTab;

            // Pumps pending UI work so the tab switch takes effect right away.
            WpfUtil.DoEvents();
        }

        private void SelectColumnsTab()
        {
            tabControl.SelectedItem = columnsTab;

            WpfUtil.DoEvents();
        }

        private void SelectMetricsTab()
        {
            tabControl.SelectedItem = metricsTab;

            WpfUtil.DoEvents();
        }

        private void UpdateVisibilityState()
        {
            bool isSortRowsYes = GetSortRows();

            // When row sorting is unchecked, all six row-sort controls are hidden together; when
            // it is checked, all six are shown.
            WpfUtil.SetVisibility(isSortRowsYes, rowsSortLabel, rowsSortColumnCombo, rowsAggregationCombo, rowsInfoButton, rowsAggregationLabel, rowsSortOrderCombo);


            bool isSortColumnsYes = GetSortColumns();

            WpfUtil.SetVisibility(isSortColumnsYes, columnsSortLabel, columnsSortOrderCombo);
        }

        private StringCollection GetRows()
        {
            return rowSelector.GetValues();
        }

        private void SetRows(StringCollection e)
        {
            rowSelector.SetValues(e);
        }

        /// <summary>
        /// IsChecked.Value requires the check box never to be in the indeterminate (null) state.
        /// The same applies to the other check-box getters.
        /// </summary>
        private bool GetAddRowTotals() => addRowTotalsCheck.IsChecked.Value;

        private void SetAddRowTotals(bool e)
        {
            addRowTotalsCheck.IsChecked = e;
        }

        private bool GetSortRows() => sortRowsCheck.IsChecked.Value;

        private void SetSortRows(bool e)
        {
            sortRowsCheck.IsChecked = e;
        }

        private string GetRowsSortColumn() => rowsSortColumnCombo.SelectedValue;

        private PivotAggregation GetRowsSortAggregation() => rowsAggregationCombo.SelectedEnumValue<PivotAggregation>();

        private void SetRowsSortAggregation(PivotAggregation e)
        {
            rowsAggregationCombo.Initialize<PivotAggregation>(e);
        }

        /// <summary>
        /// The combo's item order must follow SortOrder's numeric values, because the selected
        /// index is cast directly to the enum.
        /// </summary>
        private SortOrder GetRowsSortOrder() => (SortOrder)rowsSortOrderCombo.SelectedIndex;

        private void SetRowsSortOrder(SortOrder e)
        {
            rowsSortOrderCombo.SelectedIndex = (int)e;
        }

        private StringCollection GetColumns() => columnSelector.GetValues();

        private void SetColumns(StringCollection e)
        {
            columnSelector.SetValues(e);
        }

        private bool GetAddColumnTotals() => addColumnTotalsCheck.IsChecked.Value;

        private void SetAddColumnTotals(bool e)
        {
            addColumnTotalsCheck.IsChecked = e;
        }

        private bool GetSortColumns() => sortColumnsCheck.IsChecked.Value;

        private void SetSortColumns(bool e)
        {
            sortColumnsCheck.IsChecked = e;
        }

        private SortOrder GetColumnsSortOrder() => (SortOrder)columnsSortOrderCombo.SelectedIndex;

        private void SetColumnsSortOrder(SortOrder e)
        {
            columnsSortOrderCombo.SelectedIndex = (int)e;
        }

        private CrossTableMetricCollection GetMetrics() => metricSelector.GetMetrics();

        private void SetMetrics(CrossTableMetricCollection e)
        {
            metricSelector.SetMetrics(e);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            LoadFromTable();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateEntries())
            {
                ApplyChanges();

                // Reloading copies the applied values back into the controls and clears the
                // pending-change state.
                LoadFromTable();

                // The variables view may be absent, in which case the null-conditional call skips
                // the refresh.
                GetMainWindow().GetController().GetVariablesView()?.RefreshVariableNamesInActions();

                GetMainWindow().GetWorkspaceView().IsChanged = true;
            }
        }

        private void SortRowsCheck_Changed(object sender, RoutedEventArgs e)
        {
            UpdateVisibilityState();
        }

        private void SortColumnsCheck_Changed(object sender, RoutedEventArgs e)
        {
            UpdateVisibilityState();
        }

        private void OnAnyChanged(EventArgs e)
        {
            ChangeLog vcc = new ChangeLog();
            // ReportChanges adds this editor's differences to the same log, and HasAnyChanged then
            // decides whether applying is worthwhile.
            vcc.Collect(GetCrossTable());
            var e1 = vcc;
            ReportChanges(e1);
            bool hasAnyChanged = e1.HasAnyChanged();

            IsApplyButtonEnabled = hasAnyChanged;
        }

        private bool IsApplyButtonEnabled
        {
            set
            {
                metricDownButton.IsEnabled = value;
                metricUpButton.IsEnabled = value;
            }
        }

        private void RowsInfoButton_Click(object sender, RoutedEventArgs e)
        {
            rowsSortColumnCombo.SelectIndex(-1);
        }
    }
}
