/*
 * Edits an ordered list of metric threshold definitions shown in ThresholdsList. SetThresholds
 * copies the caller's list into an ObservableCollection that the list is bound to, and
 * GetThresholds hands back a fresh copy. The add, remove and sort buttons change that collection
 * and then notify whoever registered through AddChangedListener. Items added or removed toggle
 * between the list and an empty-state grid. SetThresholds has to run first: until then thresholds
 * is null, and only RemoveButton_Click checks for that.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;



namespace Views
{
    /// <summary>
    /// Interaction logic for MetricThresholdsEditor.xaml
    /// </summary>
    internal sealed partial class MetricThresholdsEditor : UserControl
    {
        /// <summary>
        /// Replaced as a whole by SetThresholds. Edits made through the buttons act on this
        /// collection, not on the list the caller passed in.
        /// </summary>
        private ObservableCollection<MetricThresholdDefinition> thresholds;
        /// <summary>
        /// A multicast delegate managed through AddChangedListener and RemoveChangedListener
        /// instead of a public event.
        /// </summary>
        private EventHandler changed;

        #region Constructors and Destructors

        public MetricThresholdsEditor()
        {
            // After the XAML is loaded, the handler hooks the list's Items view rather than
            // thresholds, so it keeps working when SetThresholds swaps in a new collection.
            InitializeComponent();
            ((INotifyCollectionChanged)ThresholdsList.Items).CollectionChanged += ThresholdItems_CollectionChanged;
        }

        #endregion
        #region Busyness


        /// <summary>
        /// Validates the end-user input of each threshold and checks that
        /// fixed thresholds are in ascending order.
        /// Only to be called if control is used.
        /// </summary>
        /// <param name="b">Action to take on invalid input.
        /// If null, no action is taken except displaying error message.</param>
        /// <returns>True if all thresholds are valid.</returns>
        public bool ValidateThresholds(Action b)
        {
            ThresholdEditor thresholdDefinitionControl;
            // Only Fixed thresholds take part in the order check, and other types are skipped.
            // Example: Fixed 10, then another type, then Fixed 10 fails because 10 >= 10, so
            // values must rise strictly.
            decimal? previousFixedValue = null;
            foreach (MetricThresholdDefinition metricThresholdDefinition in thresholds)
            {
                // When no item control is found, per-item input validation is skipped for that
                // definition, but the order check still runs.
                thresholdDefinitionControl = WpfUtil.FindItemControl<ThresholdEditor>(ThresholdsList,
                    metricThresholdDefinition, "control", true);
                if (thresholdDefinitionControl != null)
                {
                    // Validation stops at the first item whose input fails, and later items are
                    // not examined.
                    if (!thresholdDefinitionControl.ValidateInput(b))
                    {
                        return false;
                    }
                }
                if (metricThresholdDefinition.ThresholdType == CatalogMetricThresholdType.Fixed)
                {
                    if (previousFixedValue.HasValue &&
                        previousFixedValue >= metricThresholdDefinition.FixedValue)
                    {
                        if (b != null)
                        {
                            b();
                        }
                        // When the order check fails, the callback runs first, then focus moves to
                        // the offending editor, then the error message is shown.
                        thresholdDefinitionControl?.FocusInvalidInput();
                        MessageDialogs.ShowError(Localizer.Localize("MetricDefinitionErrorLowerThenPrevious"), this);
                        return false;
                    }
                    previousFixedValue = metricThresholdDefinition.FixedValue;
                }
            }
            return true;
        }

        #endregion

        #region Methods

        void Threshold_Changed(object b, EventArgs d)
        {
            RaiseChanged(EventArgs.Empty);
        }

        void SortButton_Click(object b, RoutedEventArgs d)
        {
            // Listeners are notified only when Reorder reports true.
            if (ListReorderDialog<MetricThresholdDefinition>.Reorder(thresholds, "Nothing", null, "MetricThresholdSortGridColumn", null, null, Window.GetWindow(this)))
                RaiseChanged(EventArgs.Empty);
        }

        void AddButton_Click(object b, RoutedEventArgs d)
        {
            // New thresholds are Fixed with value 0 and are appended at the end. After a positive
            // Fixed value this fails the ascending check until the user edits it.
            thresholds.Add(MetricThresholdDefinition.NewFixed(0));
            RaiseChanged(EventArgs.Empty);
        }

        void RemoveButton_Click(object b, RoutedEventArgs d)
        {
            if (thresholds == null)
            {
                return;
            }
            ImageButton imageButton = (ImageButton)b;
            // Each row's button carries its definition in Tag. Remove drops the first matching
            // entry.
            thresholds.Remove((MetricThresholdDefinition)imageButton.Tag);
            RaiseChanged(EventArgs.Empty);
        }
        #endregion

        void ThresholdItems_CollectionChanged(object b, NotifyCollectionChangedEventArgs d)
        {
            // Reset, Replace and Move are ignored here, which is why SetThresholds calls
            // UpdateEmptyState itself.
            if (d.Action == NotifyCollectionChangedAction.Add ||
                d.Action == NotifyCollectionChangedAction.Remove)
            {
                UpdateEmptyState();
            }
        }

        void UpdateEmptyState()
        {
            bool hasItems = !CollectionUtil.IsListNullOrEmpty(GetThresholds());
            WpfUtil.SetVisibility(hasItems, ThresholdsList);
            WpfUtil.SetVisibility(!hasItems, EmptyStateGrid);
        }

        public List<MetricThresholdDefinition> GetThresholds()
        {
            // Returns a new list, so callers can change it without affecting the bound collection.
            return thresholds.ToList<MetricThresholdDefinition>();
        }

        public void SetThresholds(List<MetricThresholdDefinition> b)
        {
            thresholds = new ObservableCollection<MetricThresholdDefinition>(b);
            ThresholdsList.ItemsSource = thresholds;
            UpdateEmptyState();
        }

        public void AddChangedListener(EventHandler b)
        {
            changed += b;
        }

        public void RemoveChangedListener(EventHandler b)
        {
            changed -= b;
        }

        private void RaiseChanged(EventArgs b)
        {
            changed?.Invoke(this, b);
        }
    }
}
