/*
 * Edits a chart placed in a PDF report through a combo of model charts, two checkboxes and a
 * legend-location list. ShowPropertiesOverride copies the chart's current values into the
 * controls. Each control handler then compares the control's value with the report chart and, only
 * when they differ, passes a description with the old and new values to ReportChangeOccurred.
 * Handlers ignore events while RefreshingUi is set, so events raised during that refresh are not
 * reported as changes.
 */
namespace Morph.PdfReporting {
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;

    /// <summary>
    /// Interaction logic for ReportChartPropertiesControl.xaml
    /// </summary>
    internal partial class ReportChartPropertiesControl : ReportObjectEditor
    {

        /// <summary>
        /// The report chart being edited. It is set once in the constructor and supplies the old
        /// side of every reported change.
        /// </summary>
        ReportChart _reportChart;

        public ReportChartPropertiesControl(ReportChart reportChart)
        {
            InitializeComponent();

            _reportChart = reportChart;
        }

        public override string Title {
            get { return "Chart Properties"; }
        }

        public override string MiniHelp {
            get { return "View and adjust the properties of a report chart."; }
        }

        public override ReportObject ReportObject {
            get { return _reportChart; }
        }

        public override void ShowPropertiesOverride() {
            // A missing model chart has no object to select, so the combo is refreshed from the
            // stored name instead of the chart.
            if (_reportChart.IsModelObjectMissing) {
                cboModelObject.Refresh(GetModel().Charts, _reportChart.ModelObjectName, null,
                    true, null);
            } else {
                cboModelObject.Refresh(GetModel().Charts, _reportChart.Chart, null, null);
            }

            ShowTitle = _reportChart.ShowTitle;
            ShowAnnotation = _reportChart.ShowAnnotation;
            LegendLocation = _reportChart.LegendLocation;
        }

        void cboModelObject_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (RefreshingUi) return;
            // Reselecting the chart the report already references reports nothing.
            if(Chart == _reportChart.Chart) return;

            ReportChangeOccurred(
                "Model Object name was changed",
                _reportChart.ModelObject,
                Chart);
        }

        void chkShowTitle_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e) {
            if (RefreshingUi) return;
            if (ShowTitle == _reportChart.ShowTitle) return;

            ReportChangeOccurred(
                "Show Title was changed",
                _reportChart.ShowTitle,
                ShowTitle);
        }

        void chkShowAnnotation_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e) {
            if (RefreshingUi) return;
            if (ShowAnnotation == _reportChart.ShowAnnotation) return;

            ReportChangeOccurred(
                "Show Annotation was changed",
                _reportChart.ShowAnnotation,
                ShowAnnotation);
        }

        void ctlLegendLocation_SelectionChanged(object sender, StringEventArgs e) {
            if (RefreshingUi) return;
            if (LegendLocation == _reportChart.LegendLocation) return;

            ReportChangeOccurred(
                "Legend Location was changed",
                _reportChart.LegendLocation,
                LegendLocation);
        }

        /// <summary>
        /// The chart currently chosen in the combo, which may differ from the one stored on the
        /// report chart until a change is reported.
        /// </summary>
        Chart Chart {
            get { return cboModelObject.GetModelObject(); }
        }

        public bool ShowTitle {
            // Reading IsChecked.Value requires the checkbox to be checked or unchecked, not
            // indeterminate.
            get { return chkShowTitle.IsChecked.Value; }
            set { chkShowTitle.IsChecked = value;}
        }

        public bool ShowAnnotation {
            get { return chkShowAnnotation.IsChecked.Value; }
            set { chkShowAnnotation.IsChecked = value; }
        }

        public ReportChartLegendLocation LegendLocation {
            // Index and enum are cast directly, so the list's item order must match the enum's
            // numeric values: the item at index 2 maps to the member whose value is 2.
            get { return (ReportChartLegendLocation)ctlLegendLocation.SelectedIndex; }
            set { ctlLegendLocation.SelectedIndex = (int)value; }
        }
    }
}
