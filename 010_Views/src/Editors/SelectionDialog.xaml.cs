#region

using System;
using System.Collections;
using System.Windows;
using Morph.CSContracts.Util;

#endregion

namespace Editors
{
    /// <summary>
    ///   Dialog that lets the user pick an item from a list.
    /// </summary>
    internal sealed partial class SelectionDialog : DialogWindow
    {
        /// <summary>
        ///   a collection or array of items to bind to the list box
        /// </summary>
        private IEnumerable _items;

        /// <summary>
        /// The selected item from the list box.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        ///   Initializes a new instance of the <see cref="SelectionDialog" /> class.
        /// </summary>
        public SelectionDialog()
        {
            InitializeComponent();
        }

        public IEnumerable GetItems()
        {
            return _items;
        }

        public void SetItems(IEnumerable value)
        {
            _items = value;
        }

        public Object GetSelectedItem()
        {
            return _selectedItem;
        }

        public void SetSelectedItem(Object value)
        {
            _selectedItem = value;
        }

        private void SelectionDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Items and selection are applied on Loaded so that values set through SetItems and
            // SetSelectedItem after construction but before ShowDialog take effect.
            ItemList.ItemsSource = GetItems();
            ItemList.SelectedItem = GetSelectedItem();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Focuses the selected item's container each time the window is activated, so keyboard
            // navigation starts from the current selection.
            WpfUtil.FocusListBoxItem(ItemList, ItemList.SelectedItem);
        }

        private void ItemList_OnItemDoubleClick(object sender, ItemEventArgs e)
        {
            Accepted();
        }

        private void ButtonOK_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Accepted();
        }

        /// <summary>
        /// With nothing selected, OK and double-click do nothing and the dialog stays open; the
        /// stored selection changes only when the dialog is accepted.
        /// </summary>
        private void Accepted()
        {
            if (ItemList.SelectedItem != null)
            {
                SetSelectedItem(ItemList.SelectedItem);
                DialogResult = true;
            }
        }

        #region Helpers

        public void SelectByName(string value)
        {
            ItemList.SetGroupBoxLabel(false, value, null, null);
        }

        /// <summary>
        ///   Shows the selection dialog box that contains a bound to list of items.
        /// </summary>
        /// <param name="items"> The items. </param>
        /// <param name="selectedItem"> The selected item. </param>
        /// <param name="caption"> The caption. </param>
        /// <param name="title"> The title. </param>
        /// <returns> <c>true</c> if ok button pressed; otherwise, <c>false</c> . </returns>
        public static bool PickItem(IEnumerable items, ref Object selectedItem, string caption, string title)
        {
            var form = new SelectionDialog();
            form.SetItems(items);
            form.SetSelectedItem(selectedItem);

            // An empty or null title falls back to the application product name.
            if (!string.IsNullOrEmpty(title))
            {
                form.Title = title;
            }
            else
            {
                form.Title = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
            }

            if (!string.IsNullOrEmpty(caption))
            {
                form.SelectByName(caption);
            }

            // The cast is safe here because ShowDialog on a WPF window returns a non-null value
            // once the window closes, and cancel yields false.
            bool result = (bool)form.ShowDialog();

            // The caller's selectedItem is replaced only on OK; on cancel it keeps the value
            // passed in.
            if (result)
            {
                selectedItem = form.GetSelectedItem();
            }

            return result;
        }

        #endregion
    }
}
