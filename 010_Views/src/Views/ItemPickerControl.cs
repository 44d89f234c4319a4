/*
 * Lets the user choose a list of strings in one of two modes: a local list bound to itemList with
 * a remove button, or a picker that loads and selects columns. The isLocalMode flag routes Load,
 * FocusInput, GetItems, Validate and Clear to one of the two views, so SetLocalMode should run
 * before Load. Load sets the pending-changes flag and Clear resets it. Removals in the local list
 * and picker change notifications both reach listeners through the Changed event.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ItemPickerControl.xaml
    /// </summary>
    internal sealed partial class ItemPickerControl : UserControl
    {
        /// <summary>
        /// Set only through SetLocalMode; each public method reads it to pick the view it works on.
        /// </summary>
        private bool isLocalMode;
        /// <summary>
        /// Backing collection for itemList in local mode; it stays null until Load runs while local
        /// mode is on.
        /// </summary>
        private ObservableCollection<string> items;
        private bool hasPendingChanges;

        public ItemPickerControl()
        {
            InitializeComponent();
        }

        public bool HasPendingChanges()
        {
            return hasPendingChanges;
        }

        public void SetPendingChanges(bool value)
        {
            hasPendingChanges = value;
        }

        /// <summary>
        /// In local mode only selectedColumns is used, copied into a new collection; columns and
        /// flag reach only the picker in the other mode.
        /// </summary>
        public void Load(IEnumerable<string> columns, IEnumerable<string> selectedColumns, bool flag)
        {
            if (isLocalMode)
            {
                items = new ObservableCollection<string>(selectedColumns);
                itemList.ItemsSource = items;
                UpdateRemoveButton();
            }
            else
            {
                picker.LoadColumns(columns, selectedColumns, flag);
            }
            SetPendingChanges(true);
        }

        public void FocusInput()
        {
            if (isLocalMode)
            {
                itemList.Focus();
                return;
            }
            // When the picker has no columns, focus falls back to the primary action link.
            if (picker.HasColumns())
            {
                picker.Focus();
                return;
            }
            primaryAction.FocusLink();
        }

        public bool IsLocalMode()
        {
            return isLocalMode;
        }

        public void SetLocalMode(bool value)
        {
            isLocalMode = value;
            // Exactly one of the remote grid and the local panel is visible after this call.
            WpfUtil.SetVisibility(!isLocalMode, remoteGrid);
            WpfUtil.SetVisibility(isLocalMode, localPanel);
        }

        public bool PanelVisible
        {
            get
            {
                return contentPanel.IsVisible;
            }
            set
            {
                WpfUtil.SetVisibility(value, contentPanel);
            }
        }

        public List<string> GetItems()
        {
            if (isLocalMode)
            {
                return items.ToList();
            }
            return picker.GetSelectedColumnNames();
        }

        public bool Validate()
        {
            if (isLocalMode)
            {
                // An empty local list moves focus to the input and shows an error before reporting
                // failure.
                if (CollectionUtil.IsListNullOrEmpty(GetItems()))
                {
                    FocusInput();
                    MessageService.ShowError(ResourceStrings.Lookup(1419672053), null);
                    return false;
                }
                return true;
            }
            return picker.ValidateSelection(ResourceStrings.Lookup(1419661540));
        }

        public void Clear()
        {
            if (isLocalMode)
            {
                picker.ClearColumns();
            }
            else
            {
                itemList.ItemsSource = null;
            }
            SetPendingChanges(false);
        }

        private void UpdateRemoveButton()
        {
            removeButton.IsEnabled = itemList.SelectedItems.Count > 0;
        }

        private void OnPickerChanged(object sender, EventArgs e)
        {
            OnChanged(e);
        }

        private void OnPrimaryActionClick(object sender, RoutedEventArgs e)
        {
            AddItems();
        }

        private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
        {
            BrowseItems();
        }

        private void OnItemListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButton();
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // The index is read before removal so the selection can stay near the same position
            // afterwards.
            int selectedIndex = itemList.SelectedIndex;

            // Selected items are copied first because removing from items changes
            // itemList.SelectedItems during the loop.
            var selected = itemList.SelectedItems.Cast<string>().ToList();
            for (int i = selected.Count - 1; i >= 0; i--)
            {
                items.Remove(selected[i]);
            }
            // The old index is clamped to the new last index: with 5 items and index 4 removed, 4
            // items remain, so the selection moves to index 3; an emptied list gives -1, which
            // clears the selection.
            itemList.SelectedIndex = selectedIndex <= itemList.Items.Count - 1 ? selectedIndex : itemList.Items.Count - 1;
            // Removal is the only local-list edit here that raises Changed.
            OnChanged(EventArgs.Empty);
        }

        public void AddItems()
        {
            picker.DeselectAll();
        }

        public void BrowseItems()
        {
            picker.SelectAll();
        }

        public event EventHandler Changed;

        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
    }
}
