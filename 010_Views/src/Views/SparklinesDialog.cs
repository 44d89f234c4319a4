/*
 * A chart settings category for sparklines that edits three values: whether the Y axis includes
 * zero, auto scroll, and minimum point distance. LoadValuesFromChart copies them from the chart
 * into the controls. ReportChanges records the chart and then each value that differs, and
 * GetDataInner writes all three back to the chart. QueueSettingsCommand switches the hosting
 * window to a ChartEditorPage.
 */
namespace Views
{
    using System.Windows;
    using System.Windows.Media;
    using Morph.CSContracts;

    internal sealed partial class SparklinesDialog : CategoryEditorBase
    {
        private Chart chart;

        public SparklinesDialog(Chart chart)
        {
            this.chart = chart;

            InitializeComponent();
            // LayoutGrid's children exist only after InitializeComponent, so ApplyLists must come
            // after it.
            this.ApplyLists(this.LayoutGrid.Children);
        }
        
        public override object GetSource()
        {
            return chart;
        }
        
        public override string GetHeaderText()
        {
            return StringTable.Lookup(1419672801);
        }

        public override string GetIconKey()
        {
            return StringTable.Lookup(1419670016);
        }

        public override string GetTooltip()
        {
            return StringTable.Lookup(1419670047);
        }

        public override ImageSource GetIcon()
        {
            return AppServices.GetImage(StringTable.Lookup(1419670219));
        }

        public override void LoadValuesFromChart()
        {
            this.SetYAxisIncludes0(this.chart.YAxisIncludes0);
            this.SetAutoScroll(this.chart.AutoScroll);
            this.SetMinPointDistance(this.chart.MinPointDistance);
        }

        public override void ReportChanges(ChangeRecorder delta)
        {
            // The chart is added first, and the AddCAB calls that follow take only a label and the
            // old and new values.
            delta.AddT(chart);

            if (this.GetYAxisIncludes0() != chart.YAxisIncludes0)
                delta.AddCAB(StringTable.Lookup(1419670240), chart.YAxisIncludes0, this.GetYAxisIncludes0());

            if (this.GetAutoScroll() != chart.AutoScroll)
                delta.AddCAB(StringTable.Lookup(1419670267), chart.AutoScroll, this.GetAutoScroll());

            // Comparison happens after truncation to int. A slider moved from 5 to 5.4 reads as 5
            // and records no change.
            if (this.GetMinPointDistance() != this.chart.MinPointDistance)
                delta.AddCAB(StringTable.Lookup(1419670154), chart.MinPointDistance, this.GetMinPointDistance());
        }

        public override void GetDataInner()
        {
            this.chart.YAxisIncludes0 = this.GetYAxisIncludes0();
            this.chart.AutoScroll = this.GetAutoScroll();
            this.chart.MinPointDistance = this.GetMinPointDistance();
        }

        public override bool QueueSettingsCommand()
        {
            // Returning true after the panel switch reports the command as handled.
            this.GetWindow().SwitchPanel(new ChartEditorPage());

            return true;
        }

        private void MinPointSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label shows the raw double. If the slider sits at 7.8, the label reads 7.8,
            // while GetMinPointDistance returns 7.
            this.ValueLabel.Text = this.MinPointSlider.Value.ToString();
        }

        private bool GetYAxisIncludes0()
        {
            // Casting bool? to bool requires IsChecked to be true or false. A null (indeterminate)
            // state throws InvalidOperationException.
            return (bool)this.YAxisIncludesBox.IsChecked;
        }

        private void SetYAxisIncludes0(bool value)
        {
            this.YAxisIncludesBox.IsChecked = value;
        }

        private bool GetAutoScroll()
        {
            return (bool)this.AutoScrollBox.IsChecked;
        }

        private void SetAutoScroll(bool value)
        {
            this.AutoScrollBox.IsChecked = value;
        }

        private int GetMinPointDistance()
        {
            return (int)this.MinPointSlider.Value;
        }

        private void SetMinPointDistance(int value)
        {
            // The int widens to double. Reading it back returns the same value unless the slider
            // clamps it to its range.
            this.MinPointSlider.Value = value;
        }

        private void AutoScrollBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The slider is enabled only while auto scroll is checked.
            this.MinPointSlider.IsEnabled = this.GetAutoScroll();
        }
    }
}
