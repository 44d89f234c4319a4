using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ItemPickerControl.xaml
    /// </summary>
    internal sealed partial class ItemPickerControl : UserControl
    {
        #region Private members

        /// <summary>
        /// Gets or sets a list of the items: name, display text and value.
        /// </summary>
        private List<Tuple<string, string, object>> _labels = new List<Tuple<string, string, object>>();

        /// <summary>
        /// Gets or sets a string that is displayed for the items when their names are empty.
        /// </summary>
        private string _displayForDoneOutputs = String.Empty;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPickerControl"/> class.
        /// </summary>
        public ItemPickerControl() { this.InitializeComponent(); }

        #endregion Constructors

        #region Utilities

        /// <summary>
        /// Sets the <paramref name="outputs"/> in the box.
        /// </summary>
        public void SetItems(IEnumerable<String> outputs, bool sortAsc)
        {
            // The list is rebuilt from scratch, so any earlier items and values are dropped and
            // ApplyFilter below shows every item again with no filter.
            this._labels.Clear();

            foreach (var l in outputs)
            {
                // Items given only as names carry a null value, so GetItemIds turns each of them
                // into 0, because Convert.ToInt32 maps null to 0.
                this._labels.Add(new Tuple<String, String, Object>(l, this._GetOutputDisplayForItem(l), null));
            }

            // The filter text is reset to empty, so the new items are all listed even if a filter
            // was showing before.
            this.ApplyFilter(String.Empty, sortAsc);
            // The remove button's state has to be refreshed here, because rebuilding the list can
            // change the selection without going through the handler.
            this._UpdateEnabled();
        }

        /// <summary>
        /// Sets the <paramref name="outputs"/> in the box.
        /// </summary>
        public void SetItems(IEnumerable<Tuple<String, Object>> outputs, bool sortAsc)
        {
            // Same as the name-only overload, except that each item keeps the value given with it
            // as Item3.
            this._labels.Clear();

            foreach (var l in outputs)
            {
                this._labels.Add(new Tuple<String, String, Object>(l.Item1, this._GetOutputDisplayForItem(l.Item1), l.Item2));
            }

            this.ApplyFilter(String.Empty, sortAsc);
            this._UpdateEnabled();
        }

        /// <summary>
        /// Handles the selection change in the items list.
        /// </summary>
        private void _ManLblSelInxChd(object sender, SelectionChangedEventArgs e)
        {
            // Any change in selection, including one made by SelectAllItems or UnselectAllItems,
            // re-evaluates whether the remove button can be used.
            this._UpdateEnabled();
        }

        /// <summary>
        /// Removes the selected items from the list.
        /// </summary>
        private void _RemoveSelectedClick(object sender, RoutedEventArgs e)
        {
            // The index is captured before removal so that the selection can stay near where it
            // was; it is -1 when nothing is selected.
            var mInx = this.itemList.SelectedIndex;
            // The selection is copied into a list first, because SelectedItems changes while items
            // are taken out of the list.
            var selItems = this.itemList.SelectedItems.Cast<Tuple<String, String, Object>>().ToList();
            for (var i = selItems.Count - 1; i >= 0; i--)
            {
                // Items are removed both from the backing list and from the shown list, so a later
                // ApplyFilter does not bring them back.
                this._labels.Remove(selItems[i]);
                this.itemList.Items.Remove(selItems[i]);
            }

            // The old index is clamped to the last remaining item, so removing the tail selects
            // the new last one. An emptied list gives -1, which clears the selection. For example,
            // with 5 items, index 4 selected and 2 removed, index 2 is selected.
            this.itemList.SelectedIndex = mInx <= this.itemList.Items.Count - 1 ? mInx : this.itemList.Items.Count - 1;

            // raise the items removed event
            this.OnItemsRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// Updates the buttons enabled state
        /// </summary>
        private void _UpdateEnabled()
        {
            // The button is enabled only when at least one item is selected.
            this.inputText.IsEnabled = this.itemList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Gets a list of the names of all the items.
        /// </summary>
        /// <returns></returns>
        public List<string> GetItemTexts()
        {
            if (this._labels == null) { return new List<String>(); }
            // Names are returned in the order they were given, not in the sorted or filtered order
            // shown, and hidden items are included.
            return this._labels.Select(x => x.Item1).ToList();
        }

        /// <summary>
        /// Gets a list of the values of all the items.
        /// </summary>
        /// <returns></returns>
        public List<Object> GetItemValues()
        {
            if (this._labels == null) { return new List<Object>(); }
            return this._labels.Select(x => x.Item3).ToList();
        }

        /// <summary>
        /// Gets a list of the values of all the items as integers.
        /// </summary>
        /// <returns></returns>
        public List<Int32> GetItemIds()
        {
            if (this._labels == null) { return new List<Int32>(); }
            // A value that Convert.ToInt32 cannot convert throws here; null values give 0.
            return this._labels.Select(x => Convert.ToInt32(x.Item3)).ToList();
        }

        /// <summary>
        /// Checks whether there are any items.
        /// </summary>
        public Boolean CheckItemsPresent(string tblsFldsTab, Action tabSw)
        {
            // The check uses all items, not only the ones the current filter shows.
            if (CollectionUtil.IsListNullOrEmpty(this.GetItemTexts()))
            {
                // tabSw is optional. It runs before focusing and warning, so that the list is on a
                // visible tab when it takes focus.
                if (tabSw != null) { tabSw(); }

                this.FocusList();
                // tblsFldsTab is put into the warning text as it is given.
                MessageDisplay.Warn("Please select " + tblsFldsTab + " outputs.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the source so that the binding updates
        /// </summary>
        public void ClearItemsSource()
        {
            // Only ItemsSource is reset. Items added directly through SetItems or ApplyFilter are
            // not affected by this.
            this.itemList.ItemsSource = null;
        }

        /// <summary>
        /// Sets the focus in the items
        /// </summary>
        public void FocusList()
        {
            this.itemList.Focus();
        }

        /// <summary>
        /// Gets or sets the background brush of the selected items.
        /// </summary>
        public Brush ListSelectionBackgroundBrush
        {
            get { return this.itemList.GetSelectionBackground(); }
            set { this.itemList.SetSelectionBackground(value); }
        }

        /// <summary>
        /// Gets the input text
        /// </summary>
        public string GetInputText()
        {
            return this.inputText.Text;
        }

        /// <summary>
        /// Sets the input text
        /// </summary>
        public void SetInputText(string s)
        {
            this.inputText.Text = s;
        }

        /// <summary>
        /// Gets the text displayed for items with an empty name.
        /// </summary>
        public string GetDefaultItemName()
        {
            return this._displayForDoneOutputs;
        }

        /// <summary>
        /// Sets the text displayed for items with an empty name.
        /// </summary>
        public void SetDefaultItemName(string s)
        {
            this._displayForDoneOutputs = s;
        }

        /// <summary>
        /// Gets the display text for the <paramref name="item"/>; an empty item shows the default item name when one is set.
        /// </summary>
        private String _GetOutputDisplayForItem(String item)
        {
            // Only an exactly empty name is replaced, and only when a default name has been set.
            // The display text is fixed when SetItems runs, so setting the default afterwards has
            // no effect on items already loaded.
            if (item == String.Empty && !String.IsNullOrEmpty(this.GetDefaultItemName()))
            {
                return this.GetDefaultItemName();
            }

            return item;
        }

        /// <summary>
        /// Selects all items.
        /// </summary>
        public void SelectAllItems()
        {
            this.itemList.SelectAll();
        }

        /// <summary>
        /// Unselects all items.
        /// </summary>
        public void UnselectAllItems()
        {
            this.itemList.UnselectAll();
        }

        /// <summary>
        /// Sorts the items box in asc order or clears the sorting.
        /// </summary>
        public void SortItems(bool asc)
        {
            if (asc)
            {
                // Sorting uses Item2, the display text, so items with an empty name sort under the
                // default name.
                this.itemList.SortItemsControl("Item2", System.ComponentModel.ListSortDirection.Ascending);
            }
            else
            {
                // A null direction removes the sort, and the items return to the order in which
                // they were added.
                this.itemList.SortItemsControl("Item2", null);
            }
        }

        /// <summary>
        /// Shows the items whose display text contains the filter.
        /// </summary>
        public void ApplyFilter(String policyFilter, bool asc)
        {
            var filteredL = new List<Tuple<String, String, Object>>();
            if (!String.IsNullOrEmpty(policyFilter))
            {
                // The match is a case-insensitive "contains" test on the display text, not on the
                // name.
                filteredL = this._labels.Where(x => x.Item2.StringContainsCaseInsensitive(policyFilter)).ToList();
            }
            else
            {
                // With no filter, the backing list itself is walked, so every item is added in its
                // original order.
                filteredL = this._labels;
            }

            // The shown items are replaced every time, and the selection is lost.
            this.itemList.Items.Clear();
            foreach (var l in filteredL)
            {
                this.itemList.Items.Add(l);
            }

            // Sorting is applied again after each refill, because the refill adds items in
            // backing-list order.
            this.SortItems(asc);
        }

        #endregion Utilities

        #region Events

        /// <summary>
        /// Occurs when the selected items were removed from the list.
        /// </summary>
        public event EventHandler ItemsRemoved;

        /// <summary>
        /// Raises the <see cref="ItemsRemoved"/> event.
        /// </summary>
        protected void OnItemsRemoved(EventArgs e)
        {
            var handler = this.ItemsRemoved;
            // The handler is copied to a local first, so an unsubscribe between the check and the
            // call cannot cause a null call.
            if (handler != null) handler(this, e);
        }

        #endregion Events
    }
}
