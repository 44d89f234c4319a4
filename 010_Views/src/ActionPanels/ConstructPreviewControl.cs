/*
 * Runs a JSON construct preview of a dataset on a background task and shows the result in a grid,
 * keeping a second returned dataset to supply the text of the selected cell. RunConstructPreview
 * cancels any earlier run and stores a fresh source in previewCancellation, and on failure only a
 * run whose source is still current touches the display. The busy indicator appears only if the
 * work outlasts a 50 ms delay that HideBusyIndicator and CancelPreviewTasks can cancel.
 * GetCellText reads from resultDataset, so it returns empty text until a preview has produced a
 * result.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActionPanels
{
    /// <summary>
    /// Interaction logic for ConstructPreviewControl.xaml
    /// </summary>
    internal sealed partial class ConstructPreviewControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Source of the latest preview run; each run compares its own source against this one to
        /// tell whether it has been replaced.
        /// </summary>
        private CancellationTokenSource previewCancellation;
        /// <summary>
        /// Dataset behind the cell text lookups; it is set to null when a preview returns no
        /// result.
        /// </summary>
        private Dataset resultDataset;
        /// <summary>
        /// Source of the pending 50 ms busy-indicator delay; only the latest delay is reachable
        /// through it.
        /// </summary>
        private CancellationTokenSource busyDelayCancellation;

        #endregion


        #region Constructors

        public ConstructPreviewControl()
        {
            InitializeComponent();
            this.DataGrid.skn(UpdateCellText);
        }

        #endregion


        #region Methods (7) 

        // Public Methods (4) 

        public async void RunConstructPreview(Dataset e, ConstructJsonMode s, string v, bool @as, bool by, bool @do, StringCollection ds)
        {
            // Cancelling first stops the previous driver and any pending busy indicator before the
            // new source takes over.
            CancelPreviewTasks();
            var cancellation = new CancellationTokenSource();
            this.previewCancellation = cancellation;
            this.SourcePanel.skq(e);
            this.SourcePanel.sju();
            // With no source dataset the grid is cleared and no task starts, though
            // previewCancellation already holds the new source.
            if (e == null)
            {
                this.DataGrid.ska((string)ResourceStrings.beo);
                this.DataGrid.skq(null);
                this.DataGrid.sju();
                return;
            }
            try
            {
                this.DataGrid.ska((string)ResourceStrings.bes);
                this.ShowBusyIndicatorDelayed();
                // The driver runs off the UI thread, and the await resumes on the UI context so
                // the controls below can be updated.
                var res = await Task.Factory.StartNew(delegate
                {
                    var driver = new JsonConstructDriver(e, cancellation.Token) { Mode = s, ColumnName = v, MakeArrayForSingleObject = @as, ExcludeNullsFromArrays = by, GroupByColumns = @do, GroupColumns = ds};
                    return driver.Preview();
                }, cancellation.Token);
                this.HideBusyIndicator();
                // Item1 is what the grid displays and Item2 is kept for cell text; if either is
                // null, both are dropped.
                if (res.Item1 == null || res.Item2 == null)
                {
                    this.resultDataset = null;
                    this.DataGrid.skq(null);
                }
                else
                {
                    var realPreview = res.Item1;
                    this.resultDataset = res.Item2;
                    this.DataGrid.skq(realPreview);
                    this.DataGrid.Focus();
                    this.DataGrid.skf(ds.Count, 0);
                }
            }
            catch (Exception ex)
            {
                // A cancelled preview also lands here, and its exception message is appended to
                // the shown text. A run replaced by a newer preview leaves the display alone.
                if (cancellation != this.previewCancellation)
                    return;
                this.HideBusyIndicator();
                this.DataGrid.ska((string)ResourceStrings.bev + ex.Message);
                this.DataGrid.skq(null);
                this.DataGrid.sju();
            }
        }

        public void RefreshPreview()
        {
            this.SourcePanel.sjv();
        }

        public void CancelPreviewTasks()
        {
            this.previewCancellation?.Cancel();
            this.busyDelayCancellation?.Cancel();
        }

        // Private Methods (3) 

        private void UpdateCellText()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.CellTextBox.Text = this.GetCellText(this.DataGrid.ske(), this.DataGrid.skd());
            Mouse.OverrideCursor = null;
        }

        public string GetCellText(int c, int r)
        {
            // Column and row must both fall within the dataset, with Width - 1 and Length - 1 as
            // the last valid indexes; the value is formatted with that field's MetaColumn format,
            // and anything else yields an empty string.
            if (this.resultDataset != null && this.resultDataset.Width > 0 && this.resultDataset.Length > 0 && NumberUtil.IsBetween(c, 0, resultDataset.Width - 1, true, true) && NumberUtil.IsBetween(r, 0, resultDataset.Length - 1, true, true))
                return ContractsUtil.GetCellText(ContractsUtil.GetCell(resultDataset, c, r), resultDataset.Fields[c].MetaColumn.Format, null);
            else
                return string.Empty;
        }

        async void ShowBusyIndicatorDelayed()
        {
            try
            {
                // The field is overwritten each time, so HideBusyIndicator can only cancel the
                // most recent delay.
                var cts = busyDelayCancellation = new CancellationTokenSource();
                await Task.Delay(50, cts.Token);
                // A cancellation during the delay throws from Task.Delay and is swallowed below,
                // leaving the panels unchanged.
                if (!cts.Token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { this.BusyIndicator });
                    WpfUtil.SetVisibility(false, new UIElement[] { this.ResultPanel });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void HideBusyIndicator()
        {
            // Cancelling first keeps a still-pending delay from showing the indicator over a
            // result that has already arrived.
            this.busyDelayCancellation?.Cancel();
            WpfUtil.SetVisibility(false, new UIElement[] { this.BusyIndicator });
            WpfUtil.SetVisibility(true, new UIElement[] { this.ResultPanel });
            WpfUtil.DoEvents();
        }

        #endregion
    }
}
