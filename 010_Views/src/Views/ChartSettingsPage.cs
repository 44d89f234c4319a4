using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Control used to adjust the display options of a report chart.
    /// </summary>
    internal sealed partial class ChartSettingsPage : ReportEditorBase
    {
        
        private Morph.CSContracts.Reporting.ReportChart reportChart;

        /// <summary>
        /// The chart is stored but not read into the controls here; the display stays at its
        /// defaults until LoadFromModel is called.
        /// </summary>
        public ChartSettingsPage(Morph.CSContracts.Reporting.ReportChart reportChart)
        {
            this.InitializeComponent();

            this.reportChart = reportChart;
        }

        /// <summary>
        /// Accesses the title of this page.
        /// </summary>
        public override string GetPageTitle() { return MorphResources.ViewReportDesign; }

        /// <summary>
        /// Accesses the help key for this page.
        /// </summary>
        public override string GetHelpKey() { return MorphResources.ReportCharPhotoTT; }

        /// <summary>
        /// This is always true for this page.
        /// </summary>
        public override bool IsReportPage() { return true; }

        /// <summary>
        /// Accesses the report chart modified by this view.
        /// </summary>
        public override ReportObject GetReportObject() { return reportChart; }

        /// <summary>
        /// Updates all display elements associated with this view manager.
        /// </summary>
        public override void LoadFromModel()
        {
            // The controls are set straight from the model. The change handlers compare against
            // the same model values, so loading does not record a change.
            this.SetShowTitle(this.reportChart.ShowTitle);
            this.SetShowAnnotation(this.reportChart.ShowAnnotation);
            this.SetLegendLocation(this.reportChart.LegendLocation);
        }

        /// <summary>
        /// This method updates the visibility of the title.
        /// </summary>
        private void OnShowTitleChanged(object sender, RoutedEventArgs e)
        {
            // A change is passed on only when the control differs from the model, with the old
            // model value before the new control value. A click that leaves the state unchanged
            // records nothing.
            if (this.GetShowTitle() != reportChart.ShowTitle)
            {
                this.ejw(
                            MorphResources.ViewReportDesignShowTitle,
                            reportChart.ShowTitle,
                            this.GetShowTitle());
            }
        }

        /// <summary>
        /// This method updates the visibility of the annotation.
        /// </summary>
        private void OnShowAnnotationChanged(object sender, RoutedEventArgs e)
        {
            if (GetShowAnnotation() != reportChart.ShowAnnotation)
            {
                this.ejw(
                            MorphResources.ViewReportDesignShowAnnotation,
                            reportChart.ShowAnnotation,
                            this.GetShowAnnotation());
            }
        }

        /// <summary>
        /// This method updates the location of the legend.
        /// </summary>
        private void OnLegendLocationChanged(object sender, ConnectorErrorEventArgs e)
        {
            // The legend control can also raise its event when SetLegendLocation assigns the index
            // during loading. The comparison keeps that from counting as an edit.
            if (this.GetLegendLocation() != this.reportChart.LegendLocation)
            {
                this.ejw(
                        MorphResources.ViewReportDesignLegendLocation,
                        this.reportChart.LegendLocation,
                        this.GetLegendLocation());
            }
        }

        /// <summary>
        /// Accesses the checkbox that determines if the chart title is
        /// visible or not.
        /// </summary>
        public bool GetShowTitle() { return this.titleCheckBox.IsChecked.Value; }
        /// <summary>
        /// Sets the checkbox that determines if the chart title is
        /// visible or not.
        /// </summary>
        public void SetShowTitle(bool showTitle) { this.titleCheckBox.IsChecked = showTitle; }
        /// <summary>
        /// Accesses the checkbox that determines if the chart annotation is
        /// visible or not.
        /// </summary>
        public bool GetShowAnnotation() { return this.annotationCheckBox.IsChecked.Value; }
        /// <summary>
        /// Sets the checkbox that determines if the chart annotation is
        /// visible or not.
        /// </summary>
        public void SetShowAnnotation(bool showAnnotation) { this.annotationCheckBox.IsChecked = showAnnotation; }
        /// <summary>
        /// Accesses the legend location for the underlying report chart.
        /// </summary>
        public Morph.CSContracts.ReportChartLegendLocation GetLegendLocation() { return (Morph.CSContracts.ReportChartLegendLocation)this.legendComboBox.SelectedIndex; }
        /// <summary>
        /// Sets the legend location for the underlying report chart.
        /// </summary>
        public void SetLegendLocation(Morph.CSContracts.ReportChartLegendLocation location) { this.legendComboBox.SelectedIndex = (int)location; }
    }
}
