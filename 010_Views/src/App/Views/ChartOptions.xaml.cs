/*
 * Edits one ReportChart: LoadChartData copies its chart, title and annotation flags and legend
 * location into the controls, and each control's change handler records an undo action through
 * AddOptionChangedUndoAction, passing the property name, the ReportChart's current value and the
 * control's value. No handler assigns to the ReportChart directly.
 */
using Morph.CSContracts.PdfReporting;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ChartOptions.xaml
    /// </summary>
    internal sealed partial class ReportChartEditor : ReportObjectEditorBase
    {
        private ReportChart _reportChart;

        public ReportChartEditor(ReportChart e)
        {
            InitializeComponent();
            _reportChart = e;
        }

        public override string GetDisplayName() { return Properties.Resources.Chart; }

        public override string MiniHelp { get { return Properties.Resources.ChartMiniHelp; } }

        public override ReportObject GetReportObject()
        {
            return _reportChart;
        }

        public override void LoadChartData()
        {
            // When the model object is missing, the selector gets the stored ModelObjectName
            // instead of a Chart reference, and the extra true argument is passed only in this
            // branch.
            if (_reportChart.IsModelObjectMissing)
            {
                chartSelector.SetAndSelectActive(GetModel().Charts, _reportChart.ModelObjectName, null, true, null);
            }
            else
            {
                chartSelector.SetAndSelectActive(GetModel().Charts, _reportChart.Chart, null, null);
            }
            SetShowTitle(_reportChart.ShowTitle);
            SetShowAnnotation(_reportChart.ShowAnnotation);
            SetLegendLocation(_reportChart.LegendLocation);
        }

        private void miscellaneoseToolbarChart_SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            // The IsInitializing check keeps control changes made while the base class is
            // initializing, such as those from the setters in LoadChartData, out of the undo
            // history. The inequality check skips events that leave the value unchanged.
            if (!IsInitializing && GetSelectedChart() != _reportChart.Chart)
            {
                AddOptionChangedUndoAction(nameof(ReportChart.ModelObject), _reportChart.ModelObject, GetSelectedChart());
            }
        }

        private void ShowTitleCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsInitializing && GetShowTitle() != _reportChart.ShowTitle)
            {
                // nameof ties the recorded name to the ReportChart property, so renaming the
                // property keeps undo entries aligned.
                AddOptionChangedUndoAction(nameof(ReportChart.ShowTitle), _reportChart.ShowTitle, GetShowTitle());
            }
        }

        private void ShowAnnotationCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsInitializing && GetShowAnnotation() != _reportChart.ShowAnnotation)
            {
                AddOptionChangedUndoAction(nameof(ReportChart.ShowAnnotation), _reportChart.ShowAnnotation, GetShowAnnotation());
            }
        }

        private void LegendLocationComboBox_SelectionChangedEventHandler(object sender, Morph.CSContracts.StringEventArgs e)
        {
            if (!IsInitializing && GetLegendLocation() != _reportChart.LegendLocation)
            {
                AddOptionChangedUndoAction(nameof(ReportChart.LegendLocation), _reportChart.LegendLocation, GetLegendLocation());
            }
        }

        private Morph.CSContracts.Chart GetSelectedChart()
        {
            return chartSelector.GetSelectedChart();
        }

        public bool GetShowTitle()
        {
            // IsChecked is a nullable bool, so Value throws if the check box is ever left in the
            // indeterminate null state.
            return showTitleCheckBox.IsChecked.Value;
        }

        public void SetShowTitle(bool e)
        {
            showTitleCheckBox.IsChecked = e;
        }

        public bool GetShowAnnotation()
        {
            return showAnnotationCheckBox.IsChecked.Value;
        }

        public void SetShowAnnotation(bool e)
        {
            showAnnotationCheckBox.IsChecked = e;
        }

        public Morph.CSContracts.ReportChartLegendLocation GetLegendLocation()
        {
            // The enum is mapped by position: combo box item order must match the enum's numeric
            // values, so index 2 becomes the member with value 2. With nothing selected,
            // SelectedIndex is -1 and the cast yields -1.
            return (Morph.CSContracts.ReportChartLegendLocation)legendLocationSelector.SelectedIndex;
        }

        public void SetLegendLocation(Morph.CSContracts.ReportChartLegendLocation e)
        {
            // Reverse of the same positional mapping, so a value outside the item range changes
            // which item is selected.
            legendLocationSelector.SelectedIndex = (int)e;
        }
    }
}
