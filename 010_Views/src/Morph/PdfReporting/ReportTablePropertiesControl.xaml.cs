/*
 * Edits a table placed in a PDF report: which model table it shows, its title and annotation
 * flags, the totals label and the per-column totals. ShowPropertiesOverride loads the controls,
 * checks whether the chosen table is missing or uncalculated, fills the totals grid and takes a
 * snapshot of the column totals. Simple fields are reported through ReportChangeOccurred when a
 * control differs from the report table. Column totals are instead compared with the snapshot and
 * reported as old and new collections. They are then written into the table's last action,
 * followed by a report UI update and, when AutoRun is on, a model run.
 */
namespace Morph.PdfReporting {
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for ReportTablePropertiesControl.xaml
    /// </summary>
    internal partial class ReportTablePropertiesControl : ReportObjectEditor
    {
        readonly ReportTable _reportTable;
        /// <summary>
        /// Snapshot of the column totals as last reported; it is the baseline for detecting the
        /// next totals change.
        /// </summary>
        ColumnTotalCollection _savedTotals;

        private const string MsgLimitedModeTableNotCalculated =
            "Limited editing mode because the table is not calculated. Columns may not be shown properly.";
        private const string MsgLimitedModeTableDeleted =
            "Limited editing mode because the table has been deleted. Columns may not be shown properly.";

        public ReportTablePropertiesControl(ReportTable reportTable)
        {
            InitializeComponent();

            _reportTable = reportTable;
        }

        public override string Title {
            get { return "Table Properties"; }
        }

        public override string MiniHelp {
            get { return "View and adjust the properties of a report table."; }
        }

        public override ReportObject ReportObject {
            get { return _reportTable; }
        }

        public override void ShowPropertiesOverride() {
            
            if (_reportTable.IsModelObjectMissing) {
                cboModelObject.Refresh(GetModel().Tables, _reportTable.ModelObjectName, null,
                    true, null);
            } else {
                cboModelObject.Refresh(GetModel().Tables, _reportTable.Table, null, null);
            }
            
            ShowTitle = _reportTable.ShowTitle;
            ShowAnnotation = _reportTable.ShowAnnotation;
            TotalsLabel = _reportTable.TotalsLabel;

            // Table reads the combo, so these calls must come after the Refresh calls above.
            PreValidate(Table); 
            ShowTotals(Table);

            // The snapshot is taken last, after the grid is filled, so the baseline matches what
            // the editor starts from.
            _savedTotals = _reportTable.ColumnTotals.Clone();
        }

        // Perform a more cursory check of the table
        void PreValidate(Table table) {
            // Checked before IsOutputValid, which cannot be read on a null table.
            if (table == null) {
                lblPrevalidation.Text = MsgLimitedModeTableDeleted;
                WpfUtil.SetVisibility(true, lblPrevalidation);
                return;
            } 

            if (!table.IsOutputValid) {
                lblPrevalidation.Text = MsgLimitedModeTableNotCalculated;
                WpfUtil.SetVisibility(true, lblPrevalidation);
                return;
            }

            WpfUtil.SetVisibility(false, lblPrevalidation);
        }

        void ShowTotals(Table table) {
            if (table != null && table.IsOutputValid) {
                // A calculated table supplies its current output field names as the columns.
                // Otherwise the names already stored in the column totals are used, so totals stay
                // editable in limited mode.
                ctlTotals.ShowData(table.Output.Dataset.FieldNames.ToList(), _reportTable.ColumnTotals);
            } else {
                ctlTotals.ShowData(_reportTable.ColumnTotals.ColumnNames.ToList(), _reportTable.ColumnTotals);
            }
        }

        // incorporates undo/redo functionality
        void ChangeTotalsLabel() {
            // The comparison means that committing an unchanged label, for example by pressing
            // Return and then losing focus, reports nothing extra.
            if (TotalsLabel != _reportTable.TotalsLabel) {
                ReportChangeOccurred(
                     "Totals Label was changed",
                     _reportTable.TotalsLabel,
                     TotalsLabel);
            }
        }

        void HandleColumnTotalsChange() {
            // Compares element by element with ColumnTotalComparer, so a DataChanged that leaves
            // every total equal to the snapshot is dropped.
            if (!_savedTotals.SequenceEqual(_reportTable.ColumnTotals,
                    new ColumnTotalComparer())) {
                var clone = _reportTable.ColumnTotals.Clone();
                ReportChangeOccurred(
                     "Column total was changed",
                     _savedTotals,
                     clone);

                // The clone becomes the next baseline, so the following comparison runs against
                // the values just reported.
                _savedTotals = clone;

                // need to update the static model's script to preserve the custom column totals
                if (!_reportTable.IsModelObjectMissing) {
                    var action = _reportTable.Table.LastAction;
                    // The table must have a last action before that action is updated with the
                    // field spec only.
                    ActionHistory.NotNull(action);
                    GetMorphClient().UpdateActionAfterCalculation(
                        action: _reportTable.Table.LastAction,
                        isWarning: false,
                        writeFieldSpecOnly: true);
                }
                
                UpdateReportUi();

                if (GetModel().AutoRun) {
                    AutoRunService.RunModel();
                }
            }
        }

        void cboModelObject_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (RefreshingUi) return;
            // After a real switch, the limited-mode notice and the totals grid are rebuilt for the
            // newly chosen table.
            if(Table == _reportTable.Table) return;

            ReportChangeOccurred(
                "Model Object name was changed",
                _reportTable.ModelObject,
                Table);

            PreValidate(Table);
            ShowTotals(Table);
        }

        void chkShowTitle_CheckedUnchecked(object sender, RoutedEventArgs e) {
            if (RefreshingUi) return;
            if (ShowTitle == _reportTable.ShowTitle) return;

            ReportChangeOccurred(
                "Show Title was changed",
                _reportTable.ShowTitle,
                ShowTitle);
        }

        void chkShowAnnotation_CheckedUnchecked(object sender, RoutedEventArgs e) {
            if (RefreshingUi) return;
            if (ShowAnnotation == _reportTable.ShowAnnotation) return;

            ReportChangeOccurred(
                "Show Annotation was changed",
                _reportTable.ShowAnnotation,
                ShowAnnotation);
        }

        void txtTotalsLabel_LostFocus(object sender, RoutedEventArgs e) {
            ChangeTotalsLabel();
        }

        void txtTotalsLabel_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // Only Return commits; other keys just edit the text until focus leaves.
            if (e.Key == System.Windows.Input.Key.Return) {
                ChangeTotalsLabel();
            }
        }

        void lnkNoTotalsForAll_Click(object sender, RoutedEventArgs e) {
            // Detached so that any DataChanged raised while every total is cleared is ignored. The
            // change is then handled once, by the explicit call below.
            ctlTotals.DataChanged -= ctlTotals_DataChanged;
            try {
                ctlTotals.TurnOffTotalsForAll();
                HandleColumnTotalsChange();
            } finally {
                // Rehooked after the change is recorded, even if an exception escapes above.
                ctlTotals.DataChanged += ctlTotals_DataChanged;
            }
        }

        void ctlTotals_DataChanged(object sender, System.EventArgs e) {
            // Events raised while RefreshingUi is set are not treated as edits to the totals.
            if (RefreshingUi) return;
            HandleColumnTotalsChange();
        }

        Table Table {
            get { return cboModelObject.GetModelObject(); }
        }

        public bool ShowTitle {
            get { return chkShowTitle.IsChecked.Value; }
            set { chkShowTitle.IsChecked = value; }
        }

        public bool ShowAnnotation {
            get { return chkShowAnnotation.IsChecked.Value; }
            set { chkShowAnnotation.IsChecked = value; }
        }

        public string TotalsLabel {
            get { return txtTotalsLabel.Text; }
            set { txtTotalsLabel.Text = value; }
        }
    }
}
