#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

#endregion

namespace Editors
{
    /// <summary>
    /// User control showing column calculator functions.
    /// </summary>
    internal sealed partial class ColumnTotalsView : UserControl {
        public ColumnTotalsView() {
            this.InitializeComponent();
            // Rows are initialised only once their containers exist; until then RefreshRows would
            // find no visual children.
            this.ColumnNames.ItemContainerGenerator.StatusChanged
                    += this.HandleContainerStatusChanged;
        }

        /// <summary>
        /// The private field used for the column statistics.
        /// </summary>
        private ColumnTotalCollection totals;

        /// <summary>
        /// A list of column statistics.
        /// </summary>
        public ColumnTotalCollection GetTotals() {
            return this.totals;
        }

        /// <summary>
        /// A list of column statistics.
        /// </summary>
        /// <param name="totals">The column stats to set.</param>
        private void SetTotals(ColumnTotalCollection totals) {
            this.totals = totals;
        }

        /// <summary>
        /// Whether stat changed events are suppressed.
        /// </summary>
        private Boolean suppressChangedEvents;

        /// <summary>
        /// Initializes the control.
        /// </summary>
        /// <param name="columnNames">The list of column names.</param>
        /// <param name="totals">The column stats.</param>
        public void BindColumns(IList<String> columnNames, ColumnTotalCollection totals) {
            this.SetTotals(totals);
            this.ColumnNames.ItemsSource = columnNames;
        }

        /// <summary>
        /// Handles the selection change of the aggregation choosers.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleAggregationChanged(Object sender, System.EventArgs e) {
            var chooser = (ActionChooser)sender;
            var columnName = (String)chooser.Tag;
            var aggregation = (Aggregation)chooser.jth();
            ColumnTotal total = this.GetTotals().FindByKey(columnName);

            // A column with no total and a choice of None adds nothing, so the collection only
            // holds columns with a real aggregation.
            if (total == null) {
                if (aggregation != Aggregation.None) {
                    this.GetTotals().Add(new ColumnTotal(columnName, aggregation));
                }
            } else {
                if (aggregation == Aggregation.None) {
                    // Choosing None removes the entry instead of storing None.
                    this.GetTotals().Remove(total);
                } else {
                    total.Aggregation = aggregation;
                }
            }

            // While RefreshRows is pushing model values into the choosers, the resulting selection
            // events must not notify listeners as if the user had made a change.
            if (!this.suppressChangedEvents) {
                this.RaiseChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the correct GUI state based the model object. Should be called after control is
        /// constructed.
        /// </summary>
        public void RefreshRows() {
            if (this.ColumnNames.ItemsSource == null) {
                return;
            }

            var panel =
                    WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this
                                    .ColumnNames);
            if (panel == null) {
                return;
            }

            // Don't set the model values when loading the dialog, so set this boolean to true
            this.suppressChangedEvents = true;
            // Only realised containers are in the virtualizing panel, so rows that have not been
            // generated yet are skipped until the next generator status change.
            foreach (Object child in panel.Children) {
                String columnName = WpfUtil.FindFirstVisualChild<TextBlock>((ContentPresenter)child).Text;
                var chooser =
                        WpfUtil.FindFirstVisualChild<ActionChooser>((ContentPresenter)
                                child);

                // The options are added only the first time, so a chooser that is reused on a
                // later refresh does not end up with duplicate entries.
                if (chooser.jte() == 0) {
                    chooser.fux(StringTable.ade(-272484838), null, null, null, Aggregation.None);
                    chooser.fux(StringTable.ade(-272418266), null, null, null, Aggregation.Max);
                    chooser.fux(StringTable.ade(-272418264), null, null, null, Aggregation.Min);
                }

                var total = this.GetTotals().FindByKey(columnName);

                if (total != null) {
                    chooser.fux(total.Aggregation);
                } else {
                    chooser.fux(Aggregation.None);
                }
            }

            // If an exception is thrown inside the loop, this reset is skipped and change events
            // stay suppressed.
            this.suppressChangedEvents = false;
        }

        /// <summary>
        /// Resets the aggregation of all statistics.
        /// </summary>
        public void ClearAggregations() {
            foreach (var total in this.GetTotals()) {
                total.Aggregation = Aggregation.None;
            }
            // Totals set to None stay in the collection; only the choosers are refreshed.
            this.RefreshRows();
        }

        /// <summary>
        /// Occurs when a column calculation mode changes.
        /// </summary>
        private event System.EventHandler mCalcModeChanged;

        /// <summary>
        /// Adds a handler that is called when a column calculation mode changes.
        /// </summary>
        public void AddChangedHandler(System.EventHandler handler) {
            this.mCalcModeChanged += handler;
        }

        /// <summary>
        /// Removes a handler that is called when a column calculation mode changes.
        /// </summary>
        public void RemoveChangedHandler(System.EventHandler handler) {
            this.mCalcModeChanged -= handler;
        }

        /// <summary>
        /// Notifies the handlers that a column calculation mode changed.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void RaiseChanged(EventArgs e) {
            // The handler is read twice, so a handler removed between the check and the call could
            // leave it null.
            if (this.mCalcModeChanged != null) {
                this.mCalcModeChanged(this, e);
            }
        }

        /// <summary>
        /// Handles the StatusChanged event of the ItemContainerGenerator for the ColumnNames control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event
        ///     data.</param>
        private void HandleContainerStatusChanged(Object sender, System.EventArgs e) {
            if (this.ColumnNames.ItemContainerGenerator.Status
                    == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
                this.RefreshRows();
            }
        }
    }
}
