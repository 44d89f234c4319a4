/*
 * Edits a metric result's prefix, postfix, thresholds and zones and shows a live preview of the
 * computed value. ShowProperties copies the edited MetricResult into the controls, and
 * GetPropertyChanges writes them back; the value path is not written back and only feeds the
 * preview. RefreshValue builds a throwaway metric item from the current control values, computes
 * it asynchronously and colours the preview by the zone returned. The format dialog, threshold
 * edits, leaving the prefix or postfix box and a change in a MetricValueSource editor all trigger
 * it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;

#nullable enable
namespace App.Dialogs
{
    internal sealed partial class MetricResultEditor : PropertyEditorBase2
    {
        /// <summary>
        /// Source for the refresh in flight; each RefreshValue cancels the previous one before
        /// starting another.
        /// </summary>
        private CancellationTokenSource refreshCancellation;

        /// <summary>
        /// Starts empty, so RefreshValue returns early until ShowProperties or a source editor
        /// supplies a path.
        /// </summary>
        private string valuePath = string.Empty;

        public MetricResultEditor()
        {
            this.InitializeComponent();
        }

        public override void ShowProperties()
        {
            // With no MetricResult being edited, the controls are left as they are.
            if (this.GetMetricResult() == null)
                return;
            this.SetPrefix(this.GetMetricResult().Format.NumberCustomPrefix);
            this.SetPostfix(this.GetMetricResult().Format.NumberCustomPostfix);
            this.ThresholdEditor.SetThresholds(this.GetMetricResult().Thresholds, this.GetMetricResult().Zones);
            this.SetValuePath(this.GetMetricResult().ValuePath);
            this.RefreshValue();
        }

        public override void GetPropertyChanges()
        {
            if (this.GetMetricResult() == null)
                return;
            this.GetMetricResult().Format.NumberCustomPrefix = this.GetPrefix();
            this.GetMetricResult().Format.NumberCustomPostfix = this.GetPostfix();
            this.GetMetricResult().Thresholds = this.ThresholdEditor.GetThresholds();
            this.GetMetricResult().Zones = this.ThresholdEditor.GetZones();
        }

        public override void OnSourceEditorChanged(CatalogItemEditorBase2 editor)
        {
            // Only MetricValueSource editors change the path; any other editor is ignored.
            MetricValueSource source = editor as MetricValueSource;
            if (source != null)
            {
                this.SetValuePath(source.GetValuePath());
                this.RefreshValue();
            }
        }

        private void OnFormatButtonClick(object sender, RoutedEventArgs e)
        {
            // The result's Format is passed to the dialog; the preview refreshes only when the
            // dialog returns true.
            if (NumberFormatDialog.ShowFormatDialog(this.GetMetricResult().Format, Window.GetWindow((DependencyObject) this)))
                this.RefreshValue();
        }

        private void OnThresholdsChanged(object sender, EventArgs e)
        {
            this.RefreshValue();
        }

        private void OnPrefixLostFocus(object sender, RoutedEventArgs e)
        {
            this.RefreshValue();
        }

        private void OnPostfixLostFocus(object sender, RoutedEventArgs e)
        {
            this.RefreshValue();
        }

        private string GetPrefix()
        {
            return this.PrefixBox.Text;
        }

        private void SetPrefix(string value)
        {
            this.PrefixBox.Text = value;
        }

        private string GetPostfix()
        {
            return this.PostfixBox.Text;
        }

        private void SetPostfix(string value)
        {
            this.PostfixBox.Text = value;
        }

        public string GetValuePath()
        {
            return this.valuePath;
        }

        public void SetValuePath(string value)
        {
            this.valuePath = value;
        }

        public MetricResult GetMetricResult()
        {
            return this.GetEditedObject() as MetricResult;
        }

        public async void RefreshValue()
        {
            this.CancelRefresh();
            // Cancelling comes before the empty-path check, so an empty path also cancels a
            // pending computation while the old preview text stays.
            if (string.IsNullOrEmpty(this.GetValuePath()))
                return;

            // A separate item is computed for the preview, and the next line reads its Result as a
            // MetricResult.
            CatalogItem item = new CatalogItem()
            {
                Name = StringTable.GetString(1113299750),
                ResultType = CatalogResultType.Metric
            };
            MetricResult metric = item.Result as MetricResult;
            metric.ValuePath = this.GetValuePath();
            metric.Format.NumberCustomPrefix = this.GetPrefix();
            metric.Format.NumberCustomPostfix = this.GetPostfix();
            metric.Thresholds = this.ThresholdEditor.GetThresholds();
            metric.Zones = this.ThresholdEditor.GetZones();
            // The preview takes the number format of the edited result's Format (set by the format
            // dialog) with the prefix and postfix just set from the boxes, in a copy of its own: the
            // box values are written into the edited result only in GetPropertyChanges.
            MetricFormatDefinition format = this.GetMetricResult().Format;
            metric.Format = new MetricFormatDefinition() { NoFormatting = format.NoFormatting, DecimalSeparator = format.DecimalSeparator, DecimalPlaces = format.DecimalPlaces, ThousandSeparator = format.ThousandSeparator, NegativeNumberFormat = format.NegativeNumberFormat, NoScaling = format.NoScaling, ThousandsScalingPrefix = format.ThousandsScalingPrefix, MillionsScalingPrefix = format.MillionsScalingPrefix, BillionsScalingPrefix = format.BillionsScalingPrefix, NumberCustomPrefix = metric.Format.NumberCustomPrefix, NumberCustomPostfix = metric.Format.NumberCustomPostfix };

            this.refreshCancellation = new CancellationTokenSource();
            CatalogItemComputedMetric computed = await MetricComputer.ComputeAsync(item, Window.GetWindow((DependencyObject) this), this.refreshCancellation);
            // A null result leaves the preview text and colour unchanged.
            if (computed == null)
                return;

            this.ResultValueBox.Text = computed.MainValueText;
            // Zone picks the value brush: Good and Warning each have their own resource, and every
            // other zone falls back to a third.
            if (computed.Zone == CatalogMetricZone.Good)
                this.ResultValueBox.SetValueBrush((Brush) this.FindResource((object) StringTable.GetString(1113227066)));
            else if (computed.Zone == CatalogMetricZone.Warning)
                this.ResultValueBox.SetValueBrush((Brush) this.FindResource((object) StringTable.GetString(1113227035)));
            else
                this.ResultValueBox.SetValueBrush((Brush) this.FindResource((object) StringTable.GetString(1113299763)));
        }

        public void CancelRefresh()
        {
            // Does nothing before the first refresh, when no source exists yet.
            this.refreshCancellation?.Cancel();
        }
    }
}
