/*
 * Edits the zone assignment for a list of metric thresholds. Thresholds t0..tn-1 split the range
 * into n+1 zones: below t0, between each neighbouring pair, and above the last one. LoadThresholds
 * builds one ZoneViewModel per zone and binds the list. Once item containers exist, each row's
 * EnumComboBox is initialised from its zone, and user selections raise ZonesChanged. The edit
 * button reopens the threshold dialog and reloads, carrying existing zone choices over by
 * position. Either the list or NoThresholdsPanel is shown, depending on whether any rows exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
namespace Views;

internal sealed partial class ThresholdZoneEditor : UserControl
{
    private ObservableCollection<ZoneViewModel> _zones = new();
    private List<MetricThresholdDefinition> _thresholds = new();

    public event EventHandler? ZonesChanged;

    public ThresholdZoneEditor()
    {
        InitializeComponent();

        // Combo boxes exist only after container generation, so they are wired up in this handler
        // and not in LoadThresholds.
        ZonesList.ItemContainerGenerator.StatusChanged += OnContainerStatusChanged;
        ((INotifyCollectionChanged)ZonesList.Items).CollectionChanged += (_, e) =>
                                                                         {
                                                                             // Replacing ItemsSource in LoadThresholds raises a
                                                                             // reset rather than Add or Remove, which is why
                                                                             // LoadThresholds calls UpdateVisibility itself.
                                                                             if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
                                                                             {
                                                                                 UpdateVisibility();
                                                                             }
                                                                         };
    }

    /// <summary>
    /// Returns the stored list itself, and EditThresholdsButton_Click passes it by ref to the
    /// dialog.
    /// </summary>
    public List<MetricThresholdDefinition> GetThresholds()
    {
        return _thresholds;
    }

    private void SetThresholds(List<MetricThresholdDefinition> thresholds)
    {
        _thresholds = thresholds;
    }

    private void OnContainerStatusChanged(object? sender, EventArgs e)
    {
        if (ZonesList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
        {
            foreach (ZoneViewModel zone in ZonesList.Items)
            {
                var comboBox = WpfUtil.FindItemControl<EnumComboBox>(ZonesList, zone, ResourceStrings.ResolveString(548552103), true);
                // Unsubscribing before Initialize keeps the programmatic selection from raising
                // ZonesChanged. It also stops a repeated generation pass from attaching the
                // handler twice.
                comboBox.SelectionChanged -= OnZoneSelectionChanged;
                comboBox.Initialize(zone.Zone, new[] { CatalogMetricZone.Unknown });
                comboBox.SelectionChanged += OnZoneSelectionChanged;
            }
        }
    }

    private void OnZoneSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RaiseZonesChanged(EventArgs.Empty);
    }

    private void EditThresholdsButton_Click(object sender, RoutedEventArgs e)
    {
        var thresholds = GetThresholds();
        if (MetricThresholdDialog.EditThresholds(ref thresholds, Window.GetWindow(this)))
        {
            // Rebuilds the zone list to length thresholds.Count + 1. The first zone is kept, each
            // later position reuses the old zone at that index while one exists, and the rest
            // become Neutral. For example, old zones A,B,C with four new thresholds give
            // A,B,C,Neutral,Neutral.
            var zones = new List<CatalogMetricZone>();
            // With no existing rows, zones stays empty and LoadThresholds defaults every zone to
            // Neutral.
            if (!CollectionUtil.IsListNullOrEmpty(_zones))
            {
                zones.Add(_zones[0].Zone);
                for (int i = 0; i <= thresholds.Count - 1; i++)
                {
                    if (NumberUtil.IsBetween(i, 0, _zones.Count - 2, true, true))
                    {
                        zones.Add(_zones[i + 1].Zone);
                    }
                    else
                    {
                        zones.Add(CatalogMetricZone.Neutral);
                    }
                }
            }

            LoadThresholds(thresholds, zones);
            RaiseZonesChanged(EventArgs.Empty);
        }
    }

    public void LoadThresholds(List<MetricThresholdDefinition> thresholds, List<CatalogMetricZone> zones)
    {
        bool hasZones = !CollectionUtil.IsListNullOrEmpty(zones);
        // Zones are used only if there is exactly one more zone than thresholds. Otherwise they
        // are all discarded and every row becomes Neutral, not just the mismatched ones.
        if (hasZones && zones.Count != thresholds.Count + 1)
        {
            zones = null;
            hasZones = false;
        }

        SetThresholds(thresholds);
        // A new collection replaces the old one, so earlier row view models and their selections
        // are not reused.
        _zones = new ObservableCollection<ZoneViewModel>();

        // No thresholds means no rows, so NoThresholdsPanel is shown.
        if (!CollectionUtil.IsListNullOrEmpty(thresholds))
        {
            _zones.Add(new ZoneViewModel
                       {
                           Zone = hasZones ? zones[0] : CatalogMetricZone.Neutral,
                           DisplayName = ResourceStrings.ResolveString(548552025) + thresholds[0].DisplayName
                       });

            if (thresholds.Count > 1)
            {
                // Builds the middle rows: n thresholds give n-1 between-rows, each labelled with
                // its lower and upper threshold names.
                for (int i = 0; i <= thresholds.Count - 2; i++)
                {
                    var lower = thresholds[i];
                    var upper = thresholds[i + 1];
                    _zones.Add(new ZoneViewModel
                               {
                                   Zone = hasZones ? zones[i + 1] : CatalogMetricZone.Neutral,
                                   DisplayName = ResourceStrings.ResolveString(548552012) + lower.DisplayName + ResourceStrings.ResolveString(548552061) + upper.DisplayName
                               });
                }
            }

            _zones.Add(new ZoneViewModel
                       {
                           Zone = hasZones ? zones[zones.Count - 1] : CatalogMetricZone.Neutral,
                           DisplayName = ResourceStrings.ResolveString(548552049) + thresholds[thresholds.Count - 1].DisplayName
                       });
        }

        ZonesList.ItemsSource = _zones;
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        bool hasZones = !CollectionUtil.IsListNullOrEmpty(GetZoneRows());
        WpfUtil.SetVisibility(hasZones, ZonesList);
        WpfUtil.SetVisibility(!hasZones, NoThresholdsPanel);
    }

    /// <summary>
    /// Returns a copy, so changes to the returned list do not affect the bound rows.
    /// </summary>
    public List<ZoneViewModel> GetZoneRows()
    {
        return _zones.ToList();
    }

    public List<CatalogMetricZone> GetZones()
    {
        return _zones.Select(z => z.Zone).ToList();
    }

    private void RaiseZonesChanged(EventArgs e)
    {
        ZonesChanged?.Invoke(this, e);
    }
}
