/*
 * Provides a WPF editor for a MetricResult's number prefix, postfix, thresholds and zones, with a
 * live preview of the computed value. wue hands in the metric, loads its values into the text
 * boxes and thresholds editor, and starts a preview. wtt writes the edited values back into that
 * same object. Each preview (wub) cancels the token source of the previous one, builds a throwaway
 * catalog item from the current inputs, awaits tf.jni, and then shows the value text with a brush
 * picked by the returned zone. The named controls are assigned through IComponentConnector.Connect
 * while InitializeComponent loads the XAML, so loading and previews need the constructor to have
 * run first.
 */
namespace a
{
    using asd;
    using Morph.CSContracts;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;

    internal sealed class dje_zHKEBNM5RC8TDRTSYAEY6G33XTLDWM9HL6Q_ejd : UserControl, IComponentConnector
    {
        /// <summary>
        /// Token source of the latest preview request; wuc cancels it before wub replaces it, so
        /// the previous request is signalled when a new one starts.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        /// <summary>
        /// Value path used only for previews; while it is empty, wub cancels the pending request
        /// and computes nothing.
        /// </summary>
        private string valuePath = string.Empty;
        /// <summary>
        /// Metric being edited; while it is null, LoadFromMetric and wtt do nothing.
        /// </summary>
        private MetricResult metric;
        internal dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd prefixBox;
        internal dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd previewBox;
        internal Button formatButton;
        internal dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd postfixBox;
        internal dje_zXG9GLS4WC4P759H4QLBGPE9G4LGKW3DFE26CRUFJ_ejd thresholdsEditor;
        private bool contentLoaded;

        public dje_zHKEBNM5RC8TDRTSYAEY6G33XTLDWM9HL6Q_ejd()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The prefix, postfix, thresholds and value path are all set before wub runs, so the
        /// preview reads the freshly loaded inputs and not those of the previous metric.
        /// </summary>
        private void LoadFromMetric()
        {
            if (this.metric != null)
            {
                this.SetPrefix(this.metric.Format.NumberCustomPrefix);
                this.SetPostfix(this.metric.Format.NumberCustomPostfix);
                this.thresholdsEditor.aeui(this.metric.Thresholds, this.metric.Zones);
                this.wua(this.metric.ValuePath);
                this.wub();
            }
        }

        /// <summary>
        /// Copies the current editor state into the loaded metric object itself; the value path is
        /// not written back and keeps its loaded value.
        /// </summary>
        public void wtt()
        {
            if (this.metric != null)
            {
                this.metric.Format.NumberCustomPrefix = this.GetPrefix();
                this.metric.Format.NumberCustomPostfix = this.GetPostfix();
                this.metric.Thresholds = this.thresholdsEditor.aeud();
                this.metric.Zones = this.thresholdsEditor.aeul();
            }
        }

        /// <summary>
        /// These three handlers differ only in their event argument types, and each one refreshes
        /// the preview.
        /// </summary>
        private void dje_zB49VZGZEZCMS45QG5RYKA_ejd(object d, EventArgs e)
        {
            this.wub();
        }

        private void dje_zYPH3M9BSZGM9FVG693AAX_ejd(object d, RoutedEventArgs e)
        {
            this.wub();
        }

        private void dje_zKRBBGTBHWTKDP49ARYW2E_ejd(object d, RoutedEventArgs e)
        {
            this.wub();
        }

        private string GetPrefix() =>
            this.prefixBox.Text;

        private void SetPrefix(string d)
        {
            this.prefixBox.Text = d;
        }

        private string GetPostfix() =>
            this.postfixBox.Text;

        private void SetPostfix(string d)
        {
            this.postfixBox.Text = d;
        }

        public string wtz() =>
            this.valuePath;

        public void wua(string d)
        {
            this.valuePath = d;
        }

        /// <summary>
        /// As an async void method it cannot be awaited, so calls can overlap; cancelling the
        /// previous source first lets the older request see cancellation.
        /// </summary>
        public async void wub()
        {
            this.wuc();
            if (!string.IsNullOrEmpty(this.wtz()))
            {
                // The as-cast below relies on ResultType Metric giving the item a MetricResult as
                // its Result.
                CatalogItem item = new CatalogItem {
                    Name = xl.kxi(-5333043),
                    ResultType = CatalogResultType.Metric
                };
                MetricResult result = item.Result as MetricResult;
                result.ValuePath = this.wtz();
                result.Format.NumberCustomPrefix = this.GetPrefix();
                result.Format.NumberCustomPostfix = this.GetPostfix();
                result.Thresholds = this.thresholdsEditor.aeud();
                result.Zones = this.thresholdsEditor.aeul();
                // Copies the number format of the metric's own Format into the Format set up
                // above, keeping the prefix and postfix typed in the boxes, so the preview shows
                // them and the metric is not touched.
                // This dereferences the metric, so a preview with a value path set needs a metric.
                MetricFormatDefinition format = this.metric.Format;
                result.Format = new MetricFormatDefinition { NoFormatting = format.NoFormatting, DecimalSeparator = format.DecimalSeparator, DecimalPlaces = format.DecimalPlaces, ThousandSeparator = format.ThousandSeparator, NegativeNumberFormat = format.NegativeNumberFormat, NoScaling = format.NoScaling, ThousandsScalingPrefix = format.ThousandsScalingPrefix, MillionsScalingPrefix = format.MillionsScalingPrefix, BillionsScalingPrefix = format.BillionsScalingPrefix, NumberCustomPrefix = result.Format.NumberCustomPrefix, NumberCustomPostfix = result.Format.NumberCustomPostfix };
                // A new source is made for every request, and the next call to wuc cancels it.
                this.cancellationSource = new CancellationTokenSource();
                CatalogItemComputedMetric computedMetric = await tf.jni(item, Window.GetWindow(this), this.cancellationSource);
                // A null result leaves the previous preview text and brush in place.
                if (computedMetric != null)
                {
                    this.previewBox.Text = computedMetric.MainValueText;
                    // The Unknown zone, the Good zone and every other zone each get their own
                    // brush resource; FindResource throws if the key is missing.
                    if (computedMetric.Zone == CatalogMetricZone.Unknown)
                    {
                        this.previewBox.saz((Brush) base.FindResource(xl.kxi(-5331998)));
                    }
                    else if (computedMetric.Zone == CatalogMetricZone.Good)
                    {
                        this.previewBox.saz((Brush) base.FindResource(xl.kxi(-5332019)));
                    }
                    else
                    {
                        this.previewBox.saz((Brush) base.FindResource(xl.kxi(-5333064)));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing before the first preview, because the source is still null.
        /// </summary>
        public void wuc()
        {
            this.cancellationSource?.Cancel();
        }

        public MetricResult wud() =>
            this.metric;

        /// <summary>
        /// Replacing the metric reloads every input and immediately starts a preview for it.
        /// </summary>
        public void wue(MetricResult d)
        {
            this.metric = d;
            this.LoadFromMetric();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!this.contentLoaded)
            {
                this.contentLoaded = true;
                Application.LoadComponent(this, new Uri(xl.kxi(-5333090), UriKind.Relative));
            }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate wuf(Type d, string e) =>
            Delegate.CreateDelegate(d, this, e);

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int d, object e)
        {
            // The ids 1 to 5 are the XAML connection ids of the named elements, and only the
            // format button gets an event handler here.
            switch (d)
            {
                case 1:
                {
                    this.prefixBox = (dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd) e;
                    return;
                }
                case 2:
                {
                    this.previewBox = (dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd) e;
                    return;
                }
                case 3:
                {
                    this.formatButton = (Button) e;
                    this.formatButton.Click += new RoutedEventHandler(delegate (object s, RoutedEventArgs t) {
                        // pol receives the metric's own Format and the hosting window. Because wub
                        // copies its number settings from metric.Format, any change pol makes to
                        // that object appears in the preview that follows when pol returns true.
                        if (dje_z4RRK2VCC8R4DSYLKQH9MC9S52UT8SAZQ4Z_ejd.pol(this.metric.Format, Window.GetWindow(this)))
                        {
                            this.wub();
                        }
                    });
                    return;
                }
                case 4:
                {
                    this.postfixBox = (dje_zA37VD6Q97FQ8NVK74XDC5VB9G7SA_ejd) e;
                    return;
                }
                case 5:
                {
                    this.thresholdsEditor = (dje_zXG9GLS4WC4P759H4QLBGPE9G4LGKW3DFE26CRUFJ_ejd) e;
                    return;
                }
            }
            // Reached only for ids outside 1 to 5, which mark the content as loaded.
            this.contentLoaded = true;
        }
    }
}
