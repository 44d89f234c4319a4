/*
 * Edits the number prefix and postfix, thresholds and zones of a metric result and shows a live
 * preview of its computed value. ReadFromMetric fills the controls from the MetricResult behind
 * GetResult(), and WriteToMetric copies them back. The value path lives in a field and comes
 * either from the metric or from a SharedMemoryValueEditor2 passed to ApplySource. Every edit
 * calls RefreshValueAsync. That method cancels any earlier preview, builds a throwaway catalog
 * item from the current settings and a copy of the format, and colours the value block by the zone
 * the service returns.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Interaction logic for ComputedMetricEditor.xaml
    /// </summary>
    internal sealed partial class ComputedMetricEditor : ResultTypeEditor
    {
        /// <summary>
        /// Token source of the preview most recently started; the next refresh or CancelComputation
        /// cancels it, and each refresh replaces it with a new one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Source of the previewed value; while it is empty, RefreshValueAsync only cancels and
        /// returns.
        /// </summary>
        private string _valuePath = string.Empty;

        public ComputedMetricEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns without touching any control when the result is not a MetricResult.
        /// </summary>
        public override void ReadFromMetric()
        {
            if (GetMetricResult() == null) return;

            SetNumberPrefix(GetMetricResult().Format.NumberCustomPrefix);
            SetNumberPostfix(GetMetricResult().Format.NumberCustomPostfix);
            ThresholdZonesEditor.LoadThresholds(GetMetricResult().Thresholds, GetMetricResult().Zones);
            SetValuePath(GetMetricResult().ValuePath);
            // Runs after SetValuePath because the refresh returns early on an empty path.
            RefreshValueAsync();
        }

        /// <summary>
        /// Only the prefix, postfix, thresholds and zones are copied back here.
        /// </summary>
        public override void WriteToMetric()
        {
            if (GetMetricResult() == null) return;
            GetMetricResult().Format.NumberCustomPrefix = GetNumberPrefix();
            GetMetricResult().Format.NumberCustomPostfix = GetNumberPostfix();
            GetMetricResult().Thresholds = ThresholdZonesEditor.GetThresholds();
            GetMetricResult().Zones = ThresholdZonesEditor.GetZones();
        }

        /// <summary>
        /// Only a SharedMemoryValueEditor2 source supplies a new value path; any other source is
        /// ignored.
        /// </summary>
        public override void ApplySource(CatalogItemPageBase source)
        {
            if (source is SharedMemoryValueEditor2 editor)
            {
                SetValuePath(editor.GetValue());
                RefreshValueAsync();
            }
        }

        private void ThresholdZones_ValueChanged(object sender, EventArgs e)
        {
            RefreshValueAsync();
        }

        private void PrefixBox_LostFocus(object sender, RoutedEventArgs e)
        {
            RefreshValueAsync();
        }

        private void PostfixBox_LostFocus(object sender, RoutedEventArgs e)
        {
            RefreshValueAsync();
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            // The preview is refreshed only when the dialog returns true.
            if (MetricFormatDialog.EditFormat(GetMetricResult().Format, Window.GetWindow(this)))
            {
                RefreshValueAsync();
            }
        }

        private string GetNumberPrefix()
        {
            return PrefixBox.Text;
        }

        private void SetNumberPrefix(string prefix)
        {
            PrefixBox.Text = prefix;
        }

        private string GetNumberPostfix()
        {
            return PostfixBox.Text;
        }

        private void SetNumberPostfix(string postfix)
        {
            PostfixBox.Text = postfix;
        }

        public string GetValuePath()
        {
            return _valuePath;
        }

        public void SetValuePath(string valuePath)
        {
            _valuePath = valuePath;
        }

        public MetricResult GetMetricResult()
        {
            return GetResult() as MetricResult;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Overlapping calls are handled by
        /// cancelling the previous token source at the start of each call.
        /// </summary>
        public async void RefreshValueAsync()
        {
            // Cancels before the empty-path check, so clearing the path still stops a running
            // preview.
            CancelComputation();
            if (string.IsNullOrEmpty(GetValuePath())) return;

            // Temporary item used only for the preview; the code relies on a Metric result type
            // giving a MetricResult in Result.
            var result = new CatalogItem()
            {
                Name = "MetricResult.ValuePicker",
                ResultType = CatalogResultType.Metric
            };
            var metric = result.Result as MetricResult;
            metric.ValuePath = GetValuePath();
            // Set visual settings
            metric.Format.NumberCustomPrefix = GetNumberPrefix();
            metric.Format.NumberCustomPostfix = GetNumberPostfix();
            metric.Thresholds = ThresholdZonesEditor.GetThresholds();
            metric.Zones = ThresholdZonesEditor.GetZones();
            // The preview takes the number format of the edited metric's Format with the prefix and
            // postfix just set from the boxes, in a copy of its own that leaves the edited metric alone.
            var format = GetMetricResult().Format;
            metric.Format = new MetricFormatDefinition { NoFormatting = format.NoFormatting, DecimalSeparator = format.DecimalSeparator, DecimalPlaces = format.DecimalPlaces, ThousandSeparator = format.ThousandSeparator, NegativeNumberFormat = format.NegativeNumberFormat, NoScaling = format.NoScaling, ThousandsScalingPrefix = format.ThousandsScalingPrefix, MillionsScalingPrefix = format.MillionsScalingPrefix, BillionsScalingPrefix = format.BillionsScalingPrefix, NumberCustomPrefix = metric.Format.NumberCustomPrefix, NumberCustomPostfix = metric.Format.NumberCustomPostfix };

            // A fresh source is needed because the previous one has just been cancelled.
            _cts = new CancellationTokenSource();
            var r = await CatalogItemService.PreviewMetricAsync(result, Window.GetWindow(this), _cts);

            // A null result leaves the value block with its previous text and background.
            if (r != null)
            {
                ValueBlock.Text = r.MainValueText;

                // Good maps to GoodBrush and Warning to WarningBrush; every other zone falls
                // through to ErrorBrush. FindResource throws if a key is missing.
                if (r.Zone == CatalogMetricZone.Good) ValueBlock.SetBackground((Brush)FindResource("GoodBrush"));
                else if (r.Zone == CatalogMetricZone.Warning) ValueBlock.SetBackground((Brush)FindResource("WarningBrush"));
                else ValueBlock.SetBackground((Brush)FindResource("ErrorBrush"));
            }
        }

        /// <summary>
        /// Only cancels; the source stays in the field until the next refresh replaces it.
        /// </summary>
        public void CancelComputation()
        {
            _cts?.Cancel();
        }
    }
}
