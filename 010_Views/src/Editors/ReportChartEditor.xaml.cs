/*
 * Edits one ReportChart: LoadFromModel copies its chart, title, annotation and legend settings
 * into a picker, two checkboxes and a combo box. Each change handler compares its control with the
 * object and calls Notify with a property name, the old value and the new one when they differ.
 * The handlers skip this while IsInitialzing is true, and none of them writes to the chart object
 * directly.
 */
namespace Editors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;
    using ReportChart = Morph.CSContracts.Reporting.ReportChart;

    internal sealed partial class ReportChartEditor : ReportEditorBase
    {
        ReportChart m_ReportChartObject;

        public ReportChartEditor(ReportChart reportChartObject)
        {
            this.InitializeComponent();

            this.m_ReportChartObject = reportChartObject;
        }

        public override String GetTypeName()
        {
            return "Graph";
        }

        public override String MiniHelp
        {
            get
            {
                return "To add graphs to PDF document.";
            }
        }

        public override ReportObject GetReportObject()
        {
            return this.m_ReportChartObject;
        }

        public override void LoadFromModel()
        {
            // When the model object is missing, the picker gets the stored ModelObjectName instead
            // of a Chart instance.
            if (this.m_ReportChartObject.IsModelObjectMissing)
            {
                this.ChartPicker.LoadItems(this.GetProject().Charts, this.m_ReportChartObject.ModelObjectName, null, true, null);
            }
            else
            {
                this.ChartPicker.LoadItems(this.GetProject().Charts, this.m_ReportChartObject.Chart, null, null);
            }

            // These setters change the controls and so can fire the change handlers, which stay
            // silent only while IsInitialzing is set.
            this.SetShowTitle(this.m_ReportChartObject.ShowTitle);
            this.SetShowAnnotation(this.m_ReportChartObject.ShowAnnotation);
            this.SetLegendLocation(this.m_ReportChartObject.LegendLocation);
        }

        private void ChartPickerChanged(System.Object v, SelectionChangedEventArgs s)
        {
            if (!this.IsInitialzing)
            {
                // The cast to Object makes this a reference comparison, so only a different chart
                // instance counts as a change.
                if ((Object)this.SelectedChart() != this.m_ReportChartObject.Chart)
                {
                Notify(ReportChartNotification.SourceName,
                this.m_ReportChartObject.ModelObject, 
                this.SelectedChart());
                }
            }
        }

        private void TitleCheckBoxChanged(System.Object v, RoutedEventArgs s)
        {
            if (!this.IsInitialzing)
            {
                if (this.GetShowTitle() != this.m_ReportChartObject.ShowTitle)
                {
                Notify(ReportChartNotification.ShowTitlePropertyName,
                this.m_ReportChartObject.ShowTitle,
                this.GetShowTitle());
                }
            }
        }

        private void AnnotationCheckBoxChanged(System.Object v, RoutedEventArgs s)
        {
            if (!this.IsInitialzing)
            {
                if (this.GetShowAnnotation() != this.m_ReportChartObject.ShowAnnotation)
                {
                Notify(ReportChartNotification.ShowAnnotationPropertyName,
                this.m_ReportChartObject.ShowAnnotation,
                this.GetShowAnnotation());
                }
            }
        }

        private void LegendComboBoxChanged(System.Object v, StringEventArgs s)
        {
            if (!this.IsInitialzing)
            {
                if (this.GetLegendLocation() != this.m_ReportChartObject.LegendLocation)
                {
                Notify(ReportChartNotification.LegendLocationPropertyName,
                this.m_ReportChartObject.LegendLocation,
                this.GetLegendLocation());
                }
            }
        }

        private Chart SelectedChart()
        {
            return this.ChartPicker.GetSelectedChart();
        }

        public Boolean GetShowTitle()
        {
            // Nullable Value throws when the checkbox is indeterminate, so these getters need
            // two-state checkboxes.
            return this.TitleCheckBox.IsChecked.Value;
        }

        public void SetShowTitle(Boolean value)
        {
            this.TitleCheckBox.IsChecked = value;
        }

        public Boolean GetShowAnnotation()
        {
            return this.AnnotationCheckBox.IsChecked.Value;
        }

        public void SetShowAnnotation(Boolean checkedValue)
        {
            this.AnnotationCheckBox.IsChecked = checkedValue;
        }

        public ReportChartLegendLocation GetLegendLocation()
        {
            // The combo box items must be ordered like the enum's numeric values; with no
            // selection, SelectedIndex -1 becomes an enum value of -1.
            return (ReportChartLegendLocation)this.LegendComboBox.SelectedIndex;
        }

        public void SetLegendLocation(ReportChartLegendLocation value)
        {
            // Example: a value whose number is 2 selects the third item.
            this.LegendComboBox.SelectedIndex = (Int32)value;
        }
    }
}
