/*
 * An editor for an ordered list of metric thresholds, shown in a headered items control that is
 * bound to an ObservableCollection. SetThresholds must be called first, because it creates the
 * collection that the other members read and change. Adding or removing items switches between the
 * list and a "no thresholds" panel, because the Items collection reports those changes. Add,
 * remove and list-edit actions notify subscribers registered through AddChangedHandler. Validate
 * checks each item's own editor and requires fixed thresholds to increase strictly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Localization;

namespace Editors
{
    /// <summary>
    /// Interaction logic for MetricThresholdEditor2.xaml
    /// </summary>
    internal sealed partial class MetricThresholdEditor2 : UserControl
    {
        public MetricThresholdEditor2()
        {
            // Subscribing to Items catches additions and removals made to the bound collection by
            // any of the buttons or the list editor.
            InitializeComponent();

            ((System.Collections.Specialized.INotifyCollectionChanged)_headeredItemsControl.Items).CollectionChanged += OnHeaderedItemsControlCollectionChanged;
        }

        // true: No error among the metrics
        public bool Validate(Action resetErrros)
        {
            // Holds the most recent fixed value seen. Thresholds of other types are skipped and do
            // not reset it, so fixed values 10, a non-fixed entry, then 5 still fail.
            decimal? lastFixed = null;
            foreach (var mctc in _metricThresholdList)
            {
                // Finds the item editor generated for this threshold. When none is found, only the
                // ordering check applies to the item.
                var mtdc = Morph.CSContracts.Util.WpfUtil.FindItemControl<MetricThresholdEditor>(_headeredItemsControl, mctc, LocalizedStrings.Get(977471508), true);
                if (mtdc != null && !mtdc.ValidateInput(resetErrros))
                    return false;
                if (mctc.ThresholdType == CatalogMetricThresholdType.Fixed)
                {
                    if (lastFixed != null)
                    {
                        // Equal values also fail. For fixed values 10, 20, 15, the check fails at
                        // 15 because 20 >= 15.
                        if (lastFixed >= mctc.FixedValue)
                        {
                            resetErrros?.Invoke();
                            mtdc?.FocusInput();
                            DialogHelper.ShowError(Localizer.Localize("Lower values have to come first."), this);
                            return false;
                        }
                    }
                    lastFixed = mctc.FixedValue;
                }
            }
            return true;
        }

        // To make sure the 'Add' and 'Remove' buttons gets displayed correctly.
        private void OnHeaderedItemsControlCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset, such as the one caused by replacing ItemsSource, is ignored here.
            // SetThresholds updates visibility itself for that reason.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                OnMetricThresholdListModified();
            }
        }

        private void OnThresholdChanged(object sender, EventArgs e)
        {
            RaiseChanged(EventArgs.Empty);
        }

        private void OnEditListClick(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified whatever the dialog's result, because the list may have
            // been edited in place.
            ListEditor<MetricThresholdDefinition>.Edit(_metricThresholdList, LocalizedStrings.Get(977531253), null, LocalizedStrings.Get(977471469), null, null, null);
            RaiseChanged(EventArgs.Empty);
        }

        private void OnAddNewClick(object sender, RoutedEventArgs e)
        {
            // The new threshold is a fixed value of 0 added at the end. If an earlier fixed value
            // such as 10 exists, Validate rejects the order until the value is changed.
            _metricThresholdList.Add(MetricThresholdDefinition.NewFixed(0));
            RaiseChanged(EventArgs.Empty);
        }

        private void OnRemoveMetricThreshold(object sender, RoutedEventArgs e)
        {
            if (_metricThresholdList == null)
                return;
            var btn = (ImageButton)sender;
            // Each remove button carries its threshold in Tag.
            _metricThresholdList.Remove((MetricThresholdDefinition)btn.Tag);
            RaiseChanged(EventArgs.Empty);
        }

        private void OnMetricThresholdListModified()
        {
            bool hasAtLeastOneItem = !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(GetThresholds());
            Morph.CSContracts.Util.WpfUtil.SetVisibility(hasAtLeastOneItem, _headeredItemsControl);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!hasAtLeastOneItem, _gridNoThresholdsInformation);
        }

        public List<MetricThresholdDefinition> GetThresholds()
        {
            // Returns a copy, so callers cannot change the bound collection directly.
            return _metricThresholdList.ToList();
        }

        public void SetThresholds(List<MetricThresholdDefinition> metricThresholdList)
        {
            // The given list is copied, so later changes to the caller's list do not appear in the
            // editor.
            _metricThresholdList = new System.Collections.ObjectModel.ObservableCollection<MetricThresholdDefinition>(metricThresholdList);
            _headeredItemsControl.ItemsSource = _metricThresholdList;
            OnMetricThresholdListModified();
        }

        public void AddChangedHandler(EventHandler handler)
        {
            // Handlers are kept in a private delegate instead of a public event.
            _metricThresholdListChanged += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            _metricThresholdListChanged -= handler;
        }

        protected void RaiseChanged(EventArgs e) => _metricThresholdListChanged?.Invoke(this, e);

        private System.Collections.ObjectModel.ObservableCollection<MetricThresholdDefinition> _metricThresholdList;

        private EventHandler _metricThresholdListChanged;
    }
}
