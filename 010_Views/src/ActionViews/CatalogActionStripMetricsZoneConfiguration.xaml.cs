/*
 * Edits which CatalogMetricZone applies to each interval between consecutive metric thresholds. N
 * thresholds give N+1 rows: one row up to the first threshold, one row between each adjacent pair,
 * and one row above the last. RebuildZones replaces the row collection. Once the item containers
 * exist, each row's EnumComboBox is initialized and wired, and any later selection change raises
 * Changed. The list and a "no thresholds" panel are shown alternately, depending on whether any
 * rows exist.
 */
using Morph.Catalog;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.TypeSafe;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Stringizer = global::LanguageResourceManager.Stringizer;

namespace ActionViews
{
    internal sealed partial class CatalogActionStripMetricsZoneConfiguration : UserControl
    {
        /// <summary>
        /// Replaced as a whole by RebuildZones rather than edited in place. GetZones reads zones
        /// from it in row order.
        /// </summary>
        private ObservableCollection<ThresholdZoneRow> _zoneConfigurationCollection = new();
        /// <summary>
        /// Returned by reference from GetThresholds, so callers see, and can alter, the list passed
        /// to RebuildZones.
        /// </summary>
        private List<MetricThresholdDefinition> _metricThresholdDefinitions = new();
        private EventHandler? _controlUpdated;

        public CatalogActionStripMetricsZoneConfiguration()
        {
            InitializeComponent();

            // The combo boxes exist only after container generation, so their setup waits for this
            // status event.
            itcZoneConfiguration.ItemContainerGenerator.StatusChanged += OnZoneConfigurationItemContainerGeneratorStatusChanged;
            itcZoneConfiguration.Items.CollectionChanged += (s, e) => {
                // Swapping ItemsSource raises a Reset, not Add or Remove, which is why
                // RebuildZones updates the visibility itself.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    UpdateListViewAndStackPanelVisibility();
                }
            };
        }

        public List<MetricThresholdDefinition> GetThresholds()
        {
            return _metricThresholdDefinitions;
        }

        private void SetMetricThresholdDefinitions(List<MetricThresholdDefinition> metricThresholdDefinitions)
        {
            _metricThresholdDefinitions = metricThresholdDefinitions;
        }

        private void OnZoneConfigurationItemContainerGeneratorStatusChanged(object? sender, EventArgs e)
        {
            if (itcZoneConfiguration.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in itcZoneConfiguration.Items)
                {
                    var zoneCb = WpfUtil.FindItemControl<EnumComboBox>(itcZoneConfiguration, item, "ZoneCb", true);
                    // Detaching before Initialize keeps the programmatic selection from raising
                    // Changed. Reattaching afterwards means a repeated status event never leaves
                    // two handlers on one box.
                    zoneCb!.SelectionChanged -= OnZoneCbSelectionChanged;
                    zoneCb!.Initialize(((ThresholdZoneRow) item).Zone, CatalogMetricZone.Unprocessable);
                    zoneCb!.SelectionChanged += OnZoneCbSelectionChanged;
                }
            }
        }

        private void OnZoneCbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        public void RebuildZones(List<MetricThresholdDefinition> metricThresholdDefinitions, List<CatalogMetricZone>? zones)
        {
            var validAndMatching = !CollectionUtil.IsListNullOrEmpty(zones);
            // Saved zones are used only when there is exactly one per row, that is, threshold
            // count + 1. Example: 2 thresholds with 2 zones fall back to Neutral everywhere.
            if (validAndMatching && zones!.Count != metricThresholdDefinitions.Count + 1)
            {
                // silent default
                zones = null;
                validAndMatching = false;
            }

            SetMetricThresholdDefinitions(metricThresholdDefinitions);
            _zoneConfigurationCollection = new ObservableCollection<ThresholdZoneRow>();
            // With no thresholds, no rows are built and the empty collection makes the "no
            // thresholds" panel visible.
            if (!CollectionUtil.IsListNullOrEmpty(metricThresholdDefinitions))
            {
                // The first row covers values up to the first threshold and takes zones[0].
                _zoneConfigurationCollection.Add(new ThresholdZoneRow{ Zone = validAndMatching ? zones![0] : CatalogMetricZone.Neutral, DisplayName = Stringizer.Get(COMMON.metric_zone_le) + " " + metricThresholdDefinitions[0].DisplayName});

                if (metricThresholdDefinitions.Count > 1)
                {
                    // Example: thresholds A, B, C give the middle rows A-B with zones[1] and B-C
                    // with zones[2]. The first row uses zones[0] and the last row zones[3].
                    for (var i = 0; i <= metricThresholdDefinitions.Count - 2; i++)
                    {
                        var metric1 = metricThresholdDefinitions[i];
                        var metric2 = metricThresholdDefinitions[i + 1];
                        _zoneConfigurationCollection.Add(
                            new ThresholdZoneRow {
                                Zone = validAndMatching ? zones![i + 1] : CatalogMetricZone.Neutral,
                                DisplayName = Stringizer.Get(COMMON.metric_zone_gt
                            ) + " " + metric1.DisplayName + " " + Stringizer.Get(COMMON.metric_zone_lte) + " " + metric2.DisplayName
                        });
                    }
                }

                // The last row covers values above the final threshold and takes the last zone.
                _zoneConfigurationCollection.Add(new ThresholdZoneRow { Zone = validAndMatching ? zones![zones.Count - 1] : CatalogMetricZone.Neutral, DisplayName = Stringizer.Get(COMMON.metric_zone_gt) + " " + metricThresholdDefinitions[metricThresholdDefinitions.Count - 1].DisplayName });
            }
            itcZoneConfiguration.ItemsSource = _zoneConfigurationCollection;

            // Called explicitly because the Reset from the ItemsSource swap is ignored by the
            // CollectionChanged handler.
            UpdateListViewAndStackPanelVisibility();
        }

        private void UpdateListViewAndStackPanelVisibility()
        {
            var visible = !CollectionUtil.IsListNullOrEmpty(GetZoneRows());
            WpfUtil.SetVisibility(visible, itcZoneConfiguration);
            WpfUtil.SetVisibility(!visible, NoThresholdsPanel);
        }

        public List<ThresholdZoneRow> GetZoneRows()
        {
            // Returns a copy; adding to it does not add rows.
            return _zoneConfigurationCollection.ToList();
        }

        public List<CatalogMetricZone> GetZones()
        {
            var metricZones = new List<CatalogMetricZone>();
            // The order matches the rows, so this list has the length RebuildZones expects and can
            // be passed back to it.
            metricZones.AddRange(_zoneConfigurationCollection.Select(c => c.Zone));
            return metricZones;
        }

        public event EventHandler? Changed
        {
            add { _controlUpdated += value; }
            remove { _controlUpdated -= value; }
        }

        protected void OnChanged(EventArgs e)
        {
            // Raised only by combo box selection changes, not by RebuildZones.
            _controlUpdated?.Invoke(this, e);
        }
    }
}
