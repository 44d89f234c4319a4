/*
 * A property panel for a report chart's legend location. The combo box index is cast to and from
 * ReportChartLegendLocation, so its items must follow the enum's order. OnViewChanged pushes the
 * view's value into the combo, and a selection change writes it back through the page context.
 */
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;

namespace Views;

sealed partial class ReportChartLegendPanel {
    public ReportChartLegendPanel() {
        InitializeComponent();
    }
    
    public ReportChartView GetChartView() {
        // Returns null when View is not a ReportChartView, and the methods below dereference the
        // result without a check.
        return View as ReportChartView;
    }

    public override string Title {
        get { return "Legend Location"; }
    }

    public override string MiniHelp {
        get { return "Move the chart legend to a specified corner of the resulting chart, or hide it."; }
    }

    public override void OnViewChanged() {
        SetSelectedLegendLocation(GetChartView().LegendLocation);
    }

    private void LegendLocationComboBox_OnSelectionChanged(object sender, StringEventArgs e) {
        // Changes are skipped while the page context is updating, and when the value already
        // matches the view. This way only a real difference goes through SetPropertyValue with its
        // old and new value.
        if (!GetPageContext().IsUpdating() &&
            GetSelectedLegendLocation() != GetChartView().LegendLocation) {
            GetPageContext().SetPropertyValue(GetChartView(), nameof(ReportChartView.LegendLocation),
                GetChartView().LegendLocation, GetSelectedLegendLocation());
        }
    }

    public ReportChartLegendLocation GetSelectedLegendLocation() {
        return (ReportChartLegendLocation) _legendLocationComboBox.SelectedIndex;
    }

    public void SetSelectedLegendLocation(ReportChartLegendLocation selectedLegendLocation) {
        _legendLocationComboBox.SelectedIndex = (int) selectedLegendLocation;
    }
}
