/*
 * Modal list of hidden action mappings that can be filtered and restored one by one.
 * ShowHiddenActionsDialog sets the filter, the callback and the owner before showing it. On Loaded
 * the dialog reads the current mappings and filters them by the text box. Restoring an item
 * removes it from both lists, restores it in the configuration, saves the configuration and runs
 * the callback so the caller can refresh.
 */
using Views;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Morph.Workflow.ActionCatalog
{
    internal partial class HiddenActionsDialog : DialogWindowBase
    {
        #region Properties

        public string Filter { get; private set; } = string.Empty;

        private List<ActionInfo> _mappings;
        /// <summary>
        /// Rebuilt on every filter change and bound as the list's ItemsSource. Removing an item
        /// from it updates the visible list.
        /// </summary>
        private ObservableCollection<ActionInfo> _filteredMappings;


        #endregion

        #region Constructors
        public HiddenActionsDialog()
        {            
            InitializeComponent();
        }

        public Action ItemsChangedCallback { get; private set; }

        #endregion

        #region Overridden Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Switches the window to manual sizing with a resize grip, so the user can enlarge the
            // list.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }
        #endregion

        #region Event Handlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowData();
        }

        private void ShowData()
        {
            _mappings = Global.Configuration.ActionCatalog.GetCurrentMappings();
            if (!string.IsNullOrEmpty(Filter))
            {
                // Setting the text raises TextChanged, which runs FilterItems. Empty text would
                // raise no change, hence the direct call in the other branch.
                ctlFilter.Text = Filter;
            }
            else
            {
                FilterItems(string.Empty);
            }
        }

        private bool HasItems => !CollectionUtil.IsListNullOrEmpty(_mappings);

        private bool HasFilteredItems => !CollectionUtil.IsListNullOrEmpty(_filteredMappings);

        private bool HasFilter => !string.IsNullOrEmpty(ctlFilter.Text);

        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(HasItems,
                ctlItems, tbFilter, ctlFilter);

            // "No matching items" shows only when mappings exist but the filter excludes all of
            // them. "No items" replaces the whole list when there are no mappings.
            WpfUtil.SetVisibility(HasItems && !HasFilteredItems,
                tbNoMatchingItems);

            WpfUtil.SetVisibility(!HasItems,
                tbNoItems);
        }

        private void ctlFilter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Clearing the text refilters to the full list through TextChanged.
                ctlFilter.Text = string.Empty;
            }
        }

        private void ctlFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            FilterItems(ctlFilter.Text);
        }

        private void FilterItems(string filter)
        {
            _filteredMappings = new ObservableCollection<ActionInfo>();
            // Whether to filter is decided by the text box contents, not by the argument, and the
            // two match because both callers pass or set that text.
            if (HasFilter)
            {
                foreach (var mapping in _mappings)
                {
                    if (AddActionSearchResultsControl.IsMatch(mapping, filter))
                    {
                        _filteredMappings.Add(mapping);
                    }
                }
            }
            else
            {
                _filteredMappings = new ObservableCollection<ActionInfo>(_mappings);
            }
            ctlItems.ItemsSource = _filteredMappings;

            SetAvailabilityOfControls();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Each restore button's Tag holds the ActionInfo of its row.
            var mapping = (ActionInfo)((Controls.ImageButton)sender).Tag;
            // The mapping is removed from both lists so the entry stays gone from the full list
            // when the filter changes.
            _mappings.Remove(mapping);
            _filteredMappings.Remove(mapping);
            SetAvailabilityOfControls();

            Global.Configuration.ActionCatalog.RestoreMapping(mapping.GetTypeName());
            Global.SaveConfiguration();

            ItemsChangedCallback?.Invoke();
        }
        #endregion

        #region Public Methods

        public static void ShowHiddenActionsDialog(
            string filter,
            Action itemsChangedCallback,
            Window owner = null)
        {
            var dlg = new HiddenActionsDialog
            {
                Filter = filter,
                ItemsChangedCallback = itemsChangedCallback,
                Owner = owner
            };
            dlg.ShowDialog();
        }
        #endregion
    }
}
