/*
 * Edits a list of cross-table metrics, each pairing a column name with an aggregation, shown as
 * rows of an items control whose source is a CrossTableMetricCollection. The host calls SetMetrics
 * and SetDataset. Once row containers exist, the constructor's handler fills each row's column
 * selector from the dataset held in ds and its aggregation combo from the metric. Adding or
 * removing rows updates the run and remove buttons and raises MetricsChanged, while edits inside a
 * row raise SelectionChanged. Validate checks for blank and duplicate column names before the host
 * proceeds.
 */
using Morph.Controls;
using Morph.Controls.Helper;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Editors
{
    /// <summary>
    /// Interaction logic for CrossTableMetricsPanel.xaml
    /// </summary>
    internal sealed partial class CrossTableMetricsPanel : UserControl
    {
        public event EventHandler MetricsChanged;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Read by the container handler and by UpdateUI; it stays null until SetDataset is called.
        /// </summary>
        MetaDataset ds;

        public CrossTableMetricsPanel()
        {
            InitializeComponent();
            metricsList.ItemContainerGenerator.StatusChanged += (sender, args) =>
            {
                // The handler runs on every generator status change, but rows are initialized only
                // after all containers exist, and each regeneration re-initializes every row from
                // its metric.
                if (metricsList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    foreach (var item in metricsList.Items)
                    {
                        WpfUtil.FindItemControl<ColumnSelector>(metricsList, item, "columnSelector", true).Initialize(GridMath.GetColumnSource(ds, ((CrossTableMetric)item).ColumnName), ((CrossTableMetric)item).ColumnName, false);
                        WpfUtil.FindItemControl<EnumComboBox>(metricsList, item, "aggregationCombo", false).Initialize(((CrossTableMetric)item).Aggregation);
                    }
                }
            };
            ((INotifyCollectionChanged)metricsList.Items).CollectionChanged += (sender, args) => { if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Remove) UpdateUI(); };
        }

        public void SetDataset(MetaDataset ds)
        {
            this.ds = ds;
            UpdateUI();
        }

        /// <summary>
        /// Validates the contents of headed items control
        /// </summary>
        /// <returns>True, if is ok</returns>
        public bool Validate(Action precondition)
        {
            // Stops at the first metric whose column name is null, empty or whitespace, and
            // precondition runs before that row is focused and the warning is shown.
            foreach (var item in GetMetrics())
                if (string.IsNullOrWhiteSpace(item.ColumnName))
                {
                    if (precondition != null)
                        precondition();
                    ItemsHelper.FocusItem(metricsList, item, "columnSelector");
                    MessageService.ShowWarning(Msg.PLEASE_ENTER_VALUE_HERE, this);
                    return false;

                }
            var duplicates = GetMetrics().GetDuplicates();
            if (!CollectionUtil.IsListNullOrEmpty(duplicates))
            {
                // A single duplicate picks the singular phrase, and two or more pick the plural.
                var msg = string.Format(Msg.XXX_UNIQUE_IS_REQUIRED, duplicates.Count == 1 ? Msg.THAT_COLUMN_NAME : Msg.THOSE_COLUMN_NAMES, duplicates.ToCommaDelimitedString());
                if (precondition != null)
                    precondition();
                // Focuses the first row whose column name matches the first duplicate.
                ItemsHelper.FocusItem(metricsList, GetMetrics().First(x => x.ColumnName == duplicates[0].ColumnName), "columnSelector");
                MessageService.ShowWarning(msg,this);
                return false;
            }
            return true;
        }

        private void UpdateUI()
        {
            this.runButton.IsEnabled = MetaDataset.IsCalculated(ds);
            // With only one row left, the remove button is disabled.
            this.removeButton.IsEnabled = metricsList.Items.Count > 1;
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            InputDialog<CrossTableMetric>.Show(GetMetrics(), "Edit Pivot", null, "Metrics", null, null, null);
        }

        private void OnColumnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnAggregationSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // Each row's remove button carries its metric in Tag, so the click removes exactly
            // that item.
            GetMetrics().Remove((CrossTableMetric)((ImageButton)sender).Tag);
            UpdateUI();
            MetricsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            GetMetrics().Add(new CrossTableMetric());
            UpdateUI();
            MetricsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Our metrics
        /// </summary>
        public CrossTableMetricCollection GetMetrics()
        {
            // This is null until SetMetrics supplies a collection, and the other methods here
            // iterate or modify the result.
            return (CrossTableMetricCollection)metricsList.ItemsSource;
        }

        public void SetMetrics(CrossTableMetricCollection metrics)
        {
            metricsList.ItemsSource = null; /* workaround for strange refreshing bug */
            metricsList.ItemsSource = metrics;
        }
    }
}
