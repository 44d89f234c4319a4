/*
 * Edits the list of cross-table metrics bound to ctlItems, where each row has a column-name combo,
 * an aggregation combo, a background-gradient button and a remove button. The host supplies the
 * metadataset through SetMetaDataset and the collection through Metrics. Once the list has
 * generated its item containers, each row's combos are filled from the metadataset's known column
 * names and the metric's aggregation. Add, remove and reorder change the bound collection in
 * place, and add and remove raise CollectionChanged. Column, aggregation and gradient edits raise
 * PropertyChanged, Validate checks for blank and duplicate column names, and Close asks the
 * gradient service to cancel its work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.CrossTables;
using Morph.Controls;
using Morph.Controls.ColorGradient;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.CrossTables
{
    /// <summary>
    /// Interaction logic for CrossTableMetricsControl.xaml
    /// </summary>
    internal partial class CrossTableMetricsControl : UserControl
    {
        /// <summary>
        /// Null until SetMetaDataset is called; ShowGradientDialog allows for that by passing a
        /// null dataset.
        /// </summary>
        private MetaDataset _metaDataset;
        /// <summary>
        /// One gradient service per control: ShowGradientDialog uses it, and Close cancels through
        /// it.
        /// </summary>
        private CrossTableGradientService _colorGradientHelper = new CrossTableGradientService();

        public CrossTableMetricsControl()
        {
            InitializeComponent();
            // The per-row combos exist only after container generation, so they are filled from
            // the StatusChanged handler rather than here; item adds and removes also re-evaluate
            // the buttons.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        public CrossTableCore CrossTableCore { get; set; }

        /// <summary>
        /// Reads back whatever ItemsSource holds, so it is null until a collection has been
        /// assigned.
        /// </summary>
        public CrossTableMetricCollection Metrics
        {
            get => (CrossTableMetricCollection)ctlItems.ItemsSource;
            set
            {
                // Force the listbox to ignore the previous value, because while they might
                // be the same for the purpose of a Equals check, it doesn't handle a change
                // to the underlying Rows collection, so a manual refresh is needed.
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;
                // The enabled state of the reorder button depends on the item count, so it is
                // recomputed for the new collection.
                SetAvailabilityOfControls();
            }
        }

        public void SetMetaDataset(MetaDataset mds)
        {
            _metaDataset = mds;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Stops at the first problem: it focuses the offending row's column combo, runs the
        /// optional callback just before the error message is shown, and returns false. It returns
        /// true only if every name is filled in and none repeats.
        /// </summary>
        public bool Validate(Action beforeMessageCallback = null)
        {
            foreach (var metric in Metrics)
            {
                if (string.IsNullOrWhiteSpace(metric.ColumnName))
                {
                    if (beforeMessageCallback != null)
                        beforeMessageCallback();
                    WpfHelpers.SetFocusOnFirstAccessibleControl(ctlItems, metric, "ctlColumnName");
                    MessageDialogs.ShowError("Please specify name to the pivot metric.", this);
                    return false;
                }
            }

            // Duplicates are checked only after every metric has passed the blank-name check.
            var duplicates = Metrics.GetDuplicates();
            if (!CollectionUtil.IsListNullOrEmpty(duplicates))
            {
                // The wording follows the count: with one duplicate the message says "The column
                // ..." followed by its name, and with two it says "The columns ..." followed by
                // both names, comma-delimited.
                var message = string.Format("You have specified the same value multiple times for the pivot metric (columns to the right of the matrix). The {0} {1} specified in the metric are ignored in the matrix, because each individual cell in the matrix can only have one value in it. Please remove the duplicates.",
                    duplicates.Count == 1 ? "column" : "columns",
                    duplicates.ToCommaDelimitedString());
                if (beforeMessageCallback != null)
                    beforeMessageCallback();
                // Focus goes to the first metric in list order whose name matches the first
                // reported duplicate.
                WpfHelpers.SetFocusOnFirstAccessibleControl(ctlItems, Metrics.First(b => b.ColumnName == duplicates[0].ColumnName), "ctlColumnName");
                MessageDialogs.ShowError(message, this);
                return false;
            }
            return true;
        }

        private void SetAvailabilityOfControls()
        {
            // Adding requires a calculated metadataset, and reordering needs at least two rows:
            // with one row the button is disabled, and with two it is enabled.
            btnAdd.IsEnabled = MetaDataset.IsCalculated(_metaDataset);
            var childCount = ctlItems.Items.Count;
            btnReorder.IsEnabled = childCount > 1;
        }

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The generator status changes several times, and only the ContainersGenerated state
            // guarantees that the row controls can be found.
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (CrossTableMetric metric in ctlItems.Items)
                {
                    var ctl0 = WpfUtil.FindItemControl<MissableItemComboBox>(ctlItems, metric, "ctlColumnName", true);
                    // The metric's current name is passed in and then preselected, so a saved name
                    // still shows even if the metadataset does not list it.
                    var names = MetaDataset.GetKnownColumnNames(_metaDataset, metric.ColumnName);
                    ctl0.LoadItemsFromStrings(names, metric.ColumnName, false);
                    var ctl2 = WpfUtil.FindItemControl<EnumComboBox>(ctlItems, metric, "cboAggregation", false);
                    ctl2.Initialize<PivotAggregation>(metric.Aggregation);
                }
            }
        }

        private void ctlItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only adds and removes change the count that matters here. A reset caused by
            // replacing ItemsSource is covered by the Metrics setter, which makes the same call
            // itself.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
            }
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // The dialog reorders the bound Metrics collection in place and labels the items by
            // DisplayName; no event is raised here.
            ListReorderDialog<CrossTableMetric>.ShowReorderDialog(this.Metrics, "DisplayName", null, "Cross Table Metric", null, null, window);
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The row's Tag carries its metric. A gradient set up for the previous column is
            // discarded before the host is notified.
            var tbo = (CrossTableMetric)((FilterSortHost)sender).Tag;
            tbo.GradientInfo = null;
            OnPropertyChanged(EventArgs.Empty);
        }

        private void cboAggregation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the aggregation also discards the metric's gradient.
            var tbo = (CrossTableMetric)((EnumComboBox)sender).Tag;
            tbo.GradientInfo = null;
            OnPropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// This is async void because it is an event handler. The button is repainted and the host
        /// notified only when the dialog reports a change.
        /// </summary>
        private async void btnBackgroundGradient_Click(object sender, RoutedEventArgs e)
        {
            var button = (ColorGradientButton)sender;
            var tbo = (CrossTableMetric)button.Tag;
            if (await ShowGradientDialog(tbo))
            {
                button.Refresh();
                OnPropertyChanged(EventArgs.Empty);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var button = (ImageButton)sender;
            // Tag identifies which metric this row's remove button belongs to.
            this.Metrics.Remove((CrossTableMetric)button.Tag);
            SetAvailabilityOfControls();
            OnCollectionChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Metrics.Add(new CrossTableMetric());
            SetAvailabilityOfControls();
            OnCollectionChanged(EventArgs.Empty);
        }

        private async Task<bool> ShowGradientDialog(CrossTableMetric metric)
        {
            // The dataset is null when no metadataset has been set.
            return await _colorGradientHelper.ConfigureGradients(CrossTableCore, metric, _metaDataset?.Dataset, this);
        }

        public void Close()
        {
            _colorGradientHelper?.CancelGradients();
        }

        /// <summary>
        /// CollectionChanged signals metrics added or removed, and PropertyChanged signals edits
        /// within a metric. Both are plain events raised with EventArgs.Empty.
        /// </summary>
        public event EventHandler CollectionChanged;
        public event EventHandler PropertyChanged;

        protected virtual void OnCollectionChanged(EventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
