/*
 * Hosts a cross table for a workspace table, with a legend, a collapse toggle and a result grid
 * stacked in three rows. BindTable must be called first: it attaches the workspace table control,
 * creates a CrossTable if the table has none, loads the legend, restores its stored expansion
 * state and runs a first computation. RefreshResult converts the CrossTable settings from contract
 * types into a DataServices CrossTableConfig of F# options, runs it with a fresh cancellation
 * token and shows either the resulting dataset or an error message. Whether the legend is expanded
 * is kept in the CrossTable itself, and a left click opens the shared cross table form for
 * editing.
 */
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CrossTable = Morph.CSContracts.CrossTable;
using CrossTableConfig = Morph.DataServices.CrossTable.CrossTableConfig;
using PivotAggregation = Morph.DataServices.Pivoting.PivotAggregation;
using RowsSort = Morph.DataServices.CrossTable.RowsSort;
using SortOrder = Morph.DataServices.Sorting.SortOrder;

namespace Editors
{
    /// <summary>
    /// A cross table control.
    /// </summary>
    internal sealed class WorkspaceCrossTableControl : UserControl
    {
        /// <summary>
        /// Set by BindTable; until then GetCrossTable returns null and RefreshResult does nothing.
        /// </summary>
        private Morph.Controls.Workspace.WorkspaceTableControl tableControl;
        private CrossTableLegendControl crossTableLegendControl;
        private LegendToggle splitter;
        private DataPreviewGrid crossTableOutputControl;

        /// <summary>
        /// Token source for the latest RefreshResult, replaced on every refresh and cancelled by
        /// the next refresh or by CancelRun.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Initializes an instance of the cross table control class.
        /// </summary>
        public WorkspaceCrossTableControl()
        {
            var grid = new Grid();

            // Row 0 holds the legend and row 1 the toggle, both sized to content, while row 2,
            // holding the output grid, takes the remaining height.
            WpfUtil.AddGridRows
            (
                grid,
                GridLength.Auto,
                GridLength.Auto,
                new GridLength(1, GridUnitType.Star)
            );

            this.crossTableLegendControl = new CrossTableLegendControl
            {

            };

            // The second index picks the row, which matches the splitter in row 1 and the output
            // in row 2.
            WpfUtil.AddToGrid
            (
                crossTableLegendControl,
                grid,
                0,
                0,
                1,
                1
            );

            // Thin strip between the legend and the result that collapses or expands the legend.
            this.splitter = new LegendToggle
            {
                Orientation = ToggleDirection.Down,
                FocusVisualStyle = null,
                Height = 9,
                ActivateSource = ResourceLookup.GetString(167762544),
                ActivateDestination = ResourceLookup.GetString(167762534)
            };

            WpfUtil.AddToGrid
            (
                splitter,
                grid,
                0,
                1,
                1,
                1
            );

            this.crossTableOutputControl = new DataPreviewGrid
            {
                IsOverflowCleared = false
            };

            WpfUtil.AddToGrid
            (
                crossTableOutputControl,
                grid,
                0,
                2,
                1,
                1
            );

            this.Content = grid;
        }

        /// <summary>
        /// Initializes the user control.
        /// </summary>
        public void BindTable(Morph.Controls.Workspace.WorkspaceTableControl tableControl)
        {
            this.tableControl = tableControl;

            if (tableControl.Table.CrossTable == null)
            {
                // Guarantees a CrossTable exists, so the legend and the visibility code below can
                // read it without null checks.
                tableControl.Table.CrossTable = new CrossTable();
            }

            // The legend is loaded before the visibility is set and before the first refresh,
            // whose finally block refreshes the legend panels.
            crossTableLegendControl.LoadDocument(this);

            SetCrossTableLegendControlVisibility();

            RefreshResult();
        }

        /// <summary>
        /// Refreshes the cross table control.
        /// </summary>
        public void RefreshResult()
        {
            if (GetCrossTable() == null)
            {
                return;
            }

            try
            {
                // Stops any earlier run before its source is disposed and replaced below.
                cancellationTokenSource?.Cancel();

                FSharpOption<RowsSort> sortRows = null;
                
                if (GetCrossTable().SortRows)
                {
                    // Row sorting carries the order, the column to sort by and the aggregation
                    // applied to that column.
                    sortRows = new RowsSort(ConvertSortOrder(GetCrossTable().RowsSortOrder), GetCrossTable().RowsSortColumn, ConvertPivotAggregation(GetCrossTable().RowsSortAggregation));
                }
                else
                {
                    sortRows = FSharpOption<RowsSort>.None;
                }

                // The cast uses FSharpOption's implicit conversion, wrapping the converted order
                // as Some; column sorting turned off gives None.
                var sortColumns = GetCrossTable().SortColumns ? (FSharpOption<SortOrder>)ConvertSortOrder(GetCrossTable().ColumnsSortOrder) : FSharpOption<SortOrder>.None;

                // A null or empty column name gives None, and so does a missing metric for the
                // values field.
                FSharpOption<string> columnField = !string.IsNullOrEmpty(GetCrossTable().Column) ? (FSharpOption<string>)GetCrossTable().Column : FSharpOption<string>.None;
                FSharpOption<string> valuesField = GetCrossTable().Metric != null ? (FSharpOption<string>)GetCrossTable().Metric.ColumnName : FSharpOption<string>.None;

                // Without a metric, Sum is passed as the aggregation.
                var valuesFieldAggregation = GetCrossTable().Metric != null ? ConvertPivotAggregation(GetCrossTable().Metric.Aggregation) : PivotAggregation.Sum;

                var config = new CrossTableConfig
                (
                    dataset: GetActiveDataset(),
                    rows: GetCrossTable().Rows.ToArray(),
                    columnsField: columnField,
                    valuesField: valuesField,
                    valuesFieldAggregation: valuesFieldAggregation,
                    columnsSortOrder: sortColumns,
                    rowsSort: sortRows,
                    addRowWithColumnTotals: GetCrossTable().AddRowWithColumnTotals,
                    addColumnWithRowTotals: GetCrossTable().AddColumnWithRowTotals
                );

                // The old source is disposed only after its Cancel above, and the new token is the
                // one that CancelRun and the next refresh will cancel.
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = new CancellationTokenSource();

                // The cross table is computed from the active or override dataset of the bound
                // table control.
                var result = Morph.DataServices.CrossTable.Execute(config, cancellationTokenSource.Token);

                var dataset = new Dataset(result.Dataset);

                // The F# result dataset is wrapped in a Dataset for the preview grid.
                crossTableOutputControl.DisplayDataset(dataset);
            }
            catch (OperationCanceledException)
            {
                // ignore exception

                return;
            }
            catch (Exception ex)
            {
                // Clearing the grid first means an error is never shown beside stale results.
                crossTableOutputControl.DisplayDataset(null);
                crossTableOutputControl.DisplayError(ex.Message);
            }
            finally
            {
                // Runs on success, on error and also after the early return for cancellation, so
                // the legend panels always match the current settings.
                crossTableLegendControl.RefreshPanels();
            }
        }

        /// <summary>
        /// Gets the source dataset.
        /// </summary>
        public IDataset GetActiveDataset()
        {
            return tableControl.GetActiveOrOverrideDataset();
        }

        /// <summary>
        /// Cancels refreshing the cross table and closes the cross table form.
        /// </summary>
        public void CancelRun()
        {
            cancellationTokenSource?.Cancel();

            // The shared form is closed only when it is open.
            if (CommandContext.GetInstance().CrossTableForm.IsFormVisible())
            {
                CommandContext.GetInstance().CrossTableForm.CloseForm(true, true);
            }
        }

        /// <summary>
        /// Maps the contract aggregation onto the DataServices one case by case; any value outside
        /// the six cases listed maps to null.
        /// </summary>
        private PivotAggregation ConvertPivotAggregation(Morph.CSContracts.PivotAggregation value)
        {
            switch (value)
            {
                case Morph.CSContracts.PivotAggregation.Sum:
                    return PivotAggregation.Sum;
                case Morph.CSContracts.PivotAggregation.Count:
                    return PivotAggregation.Count;
                case Morph.CSContracts.PivotAggregation.Min:
                    return PivotAggregation.Min;
                case Morph.CSContracts.PivotAggregation.Max:
                    return PivotAggregation.Max;
                case Morph.CSContracts.PivotAggregation.Any:
                    return PivotAggregation.Any;
                case Morph.CSContracts.PivotAggregation.Avg:
                    return PivotAggregation.Avg;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Asc and Desc are mapped; any other value maps to null.
        /// </summary>
        private SortOrder ConvertSortOrder(Morph.CSContracts.SortOrder value)
        {
            switch (value)
            {
                case Morph.CSContracts.SortOrder.Asc:
                    return SortOrder.Asc;
                case Morph.CSContracts.SortOrder.Desc:
                    return SortOrder.Desc;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the underlying cross table.
        /// </summary>
        public CrossTable GetCrossTable()
        {
            // Null when no table control is bound or when its table or cross table is missing.
            return tableControl?.Table?.CrossTable;
        }

        /// <summary>
        /// Gets the output metadata of the active action.
        /// </summary>
        public MetaDataset GetOutputMetadata()
        {
            // Metadata of the active action's first output, or null when there is no table control
            // or active action.
            return tableControl?.ActiveAction?.FirstOutput;
        }

        private void SetCrossTableLegendControlVisibility()
        {
            // Restores the legend from the stored IsLegendExpanded flag and points the toggle to
            // match.
            WpfUtil.SetVisibility(GetCrossTable().IsLegendExpanded, crossTableLegendControl);

            splitter.SetExpandCollapseDirection(GetCrossTable().IsLegendExpanded);
            
            // Toggle events go to the overload below, which sets the legend's visibility and
            // stores it in the cross table.
            splitter.Collapsed += (s, e) => SetCrossTableLegendControlVisibility(true);
            splitter.Expanded += (s, e) => SetCrossTableLegendControlVisibility(false);
        }

        private void SetCrossTableLegendControlVisibility(bool visibility)
        {
            WpfUtil.SetVisibility(visibility, crossTableLegendControl);

            // Stored on the cross table, so the next BindTable restores the same state.
            GetCrossTable().IsLegendExpanded = visibility;
        }

        /// <summary>
        /// Mouse left click event handler.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Opens the form only for a bound cross table with an active action and only when the
            // form is not already open, passing the table's CrossTable and the first output's
            // metadata.
            if (GetCrossTable() != null && tableControl.ActiveAction != null && !CommandContext.GetInstance().CrossTableForm.IsFormVisible())
            {
                CommandContext.GetInstance().CrossTableForm.ShowForm(tableControl.Table.CrossTable, tableControl.ActiveAction.FirstOutput);
            }

            // The base handler runs after the form check, whether or not the form was opened.
            base.OnMouseLeftButtonDown(e);
        }
    }
}
