/*
 * A modal WPF dialog lets the user pick one object from a given sequence. ShowPicker stores the
 * items and starting selection in fields, sets the title and optional prompt, and shows the
 * dialog. On load those fields are bound to the list, and on activation the selected entry gets
 * focus. OK or item activation copies the list's selection back and closes with a true result,
 * which ShowPicker hands back through its ref argument.
 */
using System;
using System.Collections;
using System.Windows;
using Morph.CSContracts.Util;

namespace Views {

    internal sealed partial class ItemPickerDialog : DialogWindowBase {

        private IEnumerable items;

        private object selectedItem;

        public ItemPickerDialog() {
            InitializeComponent();
        }

        public IEnumerable GetItems() {
            return items;
        }

        public void SetItems(IEnumerable value) {
            items = value;
        }

        public object GetSelectedItem() {
            return selectedItem;
        }

        public void SetSelectedItem(object value) {
            selectedItem = value;
        }

        /// <summary>
        /// Binding waits for load, so values passed to SetItems and SetSelectedItem before
        /// ShowDialog reach the list.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            BindItems();
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            WpfUtil.FocusListBoxItem(ItemList, ItemList.SelectedItem);
        }

        private void BindItems() {
            ItemList.ItemsSource = GetItems();
            ItemList.SelectedItem = GetSelectedItem();
        }

        private void OnItemActivated(object sender, ConnectorSelectedEventArgs e) {
            AcceptSelection();
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            AcceptSelection();
        }

        private void AcceptSelection() {
            // With nothing selected the dialog stays open and the stored selection keeps its
            // earlier value.
            if (ItemList.SelectedItem != null) {
                SetSelectedItem(ItemList.SelectedItem);
                DialogResult = true;
            }
        }

        public void SetPrompt(string prompt) {
            ItemList.ShowHint(false, prompt, null, null);
        }

        public static bool ShowPicker(IEnumerable items, ref object selected, string prompt, string title) {
            ItemPickerDialog dialog = new ItemPickerDialog();
            dialog.SetItems(items);
            dialog.SetSelectedItem(selected);
            // A null or empty title falls back to the application product name.
            if (!string.IsNullOrEmpty(title)) {
                dialog.Title = title;
            } else {
                dialog.Title = WpfUtil.GetApplicationProductName();
            }
            if (!string.IsNullOrEmpty(prompt)) {
                dialog.SetPrompt(prompt);
            }
            bool accepted = dialog.ShowDialog().Value;
            // Only an accepted dialog overwrites selected, so a cancelled pick leaves the caller's
            // value unchanged.
            if (accepted) {
                selected = dialog.GetSelectedItem();
            }
            return accepted;
        }
    }
}
