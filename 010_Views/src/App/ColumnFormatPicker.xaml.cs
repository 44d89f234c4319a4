/*
 * A picker that shows the format shared by a list of columns and applies a newly chosen format to
 * all of them. UpdateControl syncs the selector to the columns and enables or disables it. A user
 * selection is submitted to the main window's DoAction as a FormatChangeCommand, but only if some
 * column's format differs. The columns are then updated, the table grid is redrawn, and charts
 * that use an affected column are refreshed.
 */
#pragma warning disable 1591

namespace App {
    
    
    /// <summary>
    /// ColumnFormatPicker
    /// </summary>
    internal sealed partial class ColumnFormatPicker : FormatPickerBase {
        
        public ColumnFormatPicker() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Backing field for Columns; null and empty are both treated as "nothing selected" by
        /// UpdateControl.
        /// </summary>
        private System.Collections.Generic.List<Morph.CSContracts.Column> _Columns;

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before Columns is
        /// set; it does not call UpdateControl itself.
        /// </summary>
        public ColumnFormatPicker(System.Collections.Generic.List<Morph.CSContracts.Column> columns) : 
                this() {
            this.Columns = columns;
        }
        
        public System.Collections.Generic.List<Morph.CSContracts.Column> Columns {
            get {
                return this._Columns;
            }
            set {
                this._Columns = value;
            }
        }
        
        public override void UpdateControl() {
            if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(Columns)) {
                this.formatSelector.IsEnabled = false;
                this.infoText.Text = "No columns are currently selected.";
                return;
            }
            this.formatSelector.IsEnabled = true;
            // Detaching before assigning SelectedIndex stops the programmatic change from running
            // the handler and issuing a format change. Removing first also keeps repeated calls
            // from subscribing the handler twice.
            this.formatSelector.SelectionChanged -= new SelectionChangedHandler(this.formatSelector_SelectionChanged);
            // Item positions must match the ColumnFormat enum values, because the index is the
            // enum value cast to int. Mixed formats clear the selection with -1.
            if (System.Linq.Enumerable.All(Columns, (col) => (col.Format == Columns[0].Format))) {
                this.formatSelector.SelectedIndex = ((int)(Columns[0].Format));
            }
            else {
                this.formatSelector.SelectedIndex = -1;
            }
            if (Columns.Count == 1) {
                this.infoText.Text = "For the column " + Columns[0].Name;
            }
            else {
                this.infoText.Text = "For the currently selected columns";
            }
            this.formatSelector.SelectionChanged += new SelectionChangedHandler(this.formatSelector_SelectionChanged);
        }
        
        private void formatSelector_SelectionChanged(object sender, SelectionChangedArgs e) {
            Morph.FSContracts.ColumnFormat selF = ((Morph.FSContracts.ColumnFormat)(this.formatSelector.SelectedIndex));
            // One FormatChange is recorded per column, including columns that already have the
            // chosen format.
            if (System.Linq.Enumerable.Any(Columns, (btn) => (btn.Format != selF))) {
                FormatChangeList changeFmtActions = new FormatChangeList();
                foreach (var col in Columns) {
                    changeFmtActions.Add(new FormatChange(col, "Change Column Format", col.Format, selF));
                }
                this.FindMainWindow().DoAction(new FormatChangeCommand(this.FindMainWindow(), changeFmtActions, null));
            }
            // The assignment happens whether or not a command was issued.
            Columns.ForEach((col) => {
                col.Format = selF;
            });
            this.FindMainWindow().GetTableDetailsControl().UpdateGrid(true);
            // Chart rows are looked up only through the first column's table.
            System.Collections.Generic.List<GridChart> grList = this.FindMainWindow().FindGridRows(Columns[0].Table);
            string[] colNames = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Columns, (col) => col.Name));
            foreach (GridChart gr in grList) {
                bool shouldRefresh = false;
                // A chart is refreshed when the first chart's series column is one of the changed
                // names. Otherwise it is refreshed when the first category's column is. For
                // example, changing "Price" refreshes a chart whose series reads "Price".
                if (gr.GetChartTab().IsChartExists()) {
                    if (System.Linq.Enumerable.Any(gr.GetChartTab().GetChartAndTables().GetCharts())) {
                        Morph.CSContracts.Charting.Series ser = ((Morph.CSContracts.Charting.Series)(gr.GetChartTab().GetChartAndTables().GetCharts()[0].GetSeries()));
                        if (System.Linq.Enumerable.Contains(colNames, ser.ColumnName)) {
                            shouldRefresh = true;
                        }
                    }
                    if ((!shouldRefresh && System.Linq.Enumerable.Any(gr.GetChart().Categories))) {
                        Morph.CSContracts.Charting.Category cat = gr.GetChart().Categories[0];
                        if (System.Linq.Enumerable.Contains(colNames, cat.ColumnName)) {
                            shouldRefresh = true;
                        }
                    }
                }
                if (shouldRefresh) {
                    gr.Refresh();
                }
            }
            this.FindMainWindow().SetChartButtonsState();
        }
    }
}

#pragma warning restore 1591
