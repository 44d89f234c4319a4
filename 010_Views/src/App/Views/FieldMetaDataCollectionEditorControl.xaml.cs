/*
 * Shows a FieldMetadataCollection in a grid and supports text filtering and deleting selected
 * items. SetFields and ApplyFilter both rebuild a separate list from the collection and bind it as
 * the grid's source. A delete removes items from the collection and then re-applies the stored
 * filter to rebuild that list. Selection changes update the remove button and raise ItemSelected.
 */
using Morph.CSContracts.DataCatalog;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;

namespace App.Views
{
    internal sealed partial class FieldPickerControl
    {

        FieldMetadataCollection fieldMetaData;
        /// <summary>
        /// A separate list, distinct from fieldMetaData, that is bound to the grid; it changes only
        /// when UpdateGrid is given a rebuilt list.
        /// </summary>
        List<FieldMetadataItem> gridData;
        /// <summary>
        /// The last filter and mode are stored so that a delete can re-apply them.
        /// </summary>
        string filterString = string.Empty;
        bool filterIsInclusive;

        public FieldPickerControl()
        {
            InitializeComponent();
        }

        public FieldMetadataCollection GetFields()
        {
            return fieldMetaData;
        }

        public void SetFields(FieldMetadataCollection value)
        {
            fieldMetaData = value;
            // value must not be null, because the List constructor throws ArgumentNullException on
            // a null source.
            this.gridData = new List<FieldMetadataItem>(fieldMetaData);
            this.UpdateGrid();
        }

        private void UpdateGrid()
        {
            this.fieldGrid.ItemsSource = gridData;
            this.UpdateButtons();
        }

        private void grid_AddNewAttributeButtonClicked(object sender, RoutedEventArgs e)
        {

        }

        private void grid_EditAttributeButtonClicked(object sender, RoutedEventArgs e)
        {

        }

        private void grid_DeleteAttributeButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!this.CanDelete())
            {
                return;
            }

            try
            {
                // Copies the selection into a new list first, so removing items from the
                // collection does not disturb the enumeration.
                List<FieldMetadataItem> items = this.GetSelectedItems();
                // A single selection uses ConfirmDeleteOne with that item's column name; for
                // example, three selected items use ConfirmDelete formatted with 3.
                if (Dialogs.Confirm(items.Count == 1 ? string.Format(Strings.ConfirmDeleteOne, this.GetSelectedItem().ColumnName) : string.Format(Strings.ConfirmDelete, items.Count), Window.GetWindow(this)))
                {
                    foreach (FieldMetadataItem item in items)
                    {
                        this.fieldMetaData.Remove(item);
                    }
                    // Rebuilds gridData from the collection under the stored filter, so the
                    // removed rows leave the grid.
                    this.ApplyFilter(this.filterString, this.filterIsInclusive);
                }
            }
            catch (Exception x) { AppServices.HandleException(x, null); }
        }

        public void UpdateButtons()
        {
            WpfUtil.EnableControls(this.CanDelete(), this.removeButton);
        }

        #region User action functions

        private bool CanDelete()
        {
            // True when at least one row is selected.
            return (this.fieldGrid.SelectedItem != null);
        }

        public List<FieldMetadataItem> GetSelectedItems()
        {
            // Cast throws InvalidCastException if any selected row is not a FieldMetadataItem.
            return new List<FieldMetadataItem>(this.fieldGrid.SelectedItems.Cast<FieldMetadataItem>());
        }

        public FieldMetadataItem GetSelectedItem()
        {
            return this.fieldGrid.SelectedItem as FieldMetadataItem;
        }

        public void SetSelectedItem(FieldMetadataItem item)
        {
            this.fieldGrid.SelectedItem = item;
            this.UpdateButtons();
        }

        #endregion

        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateButtons();
            this.OnItemSelected(this.fieldGrid.SelectedItem as FieldMetadataItem);
        }

        public int GetSelectedIndex()
        {
            return fieldGrid.SelectedIndex;
        }

        public void SetSelectedIndex(int value)
        {
            fieldGrid.SelectedIndex = value;
        }

        public void ApplyFilter(string filter, bool includeMatches)
        {
            this.filterString = filter;
            this.filterIsInclusive = includeMatches;

            // A null or empty filter shows every item. With a filter, includeMatches true also
            // matches on Description, while false matches only ColumnName. For example, with
            // filter "id", column "UserId" matches in both modes, but column "Name" with
            // description "user id" matches only when includeMatches is true.
            if (!string.IsNullOrEmpty(this.filterString))
            {
                if (this.filterIsInclusive)
                {
                    this.gridData = this.fieldMetaData.Where(i => StringUtil.StringContainsCaseInsensitive(i.ColumnName, this.filterString) || StringUtil.StringContainsCaseInsensitive(i.Description, this.filterString)).ToList();
                }
                else
                {
                    this.gridData = this.fieldMetaData.Where(i => StringUtil.StringContainsCaseInsensitive(i.ColumnName, this.filterString)).ToList();
                }
            }
            else
            {
                this.gridData = new List<FieldMetadataItem>(this.fieldMetaData);
            }
            this.UpdateGrid();
        }

        public event ObjectEventHandler<FieldMetadataItem> ItemSelected;

        protected void OnItemSelected(ObjectEventArgs<FieldMetadataItem> args)
        {
            // With no subscribers, nothing is raised.
            if (ItemSelected != null)
            {
                ItemSelected(this, args);
            }
        }

        protected void OnItemSelected(FieldMetadataItem item)
        {
            OnItemSelected(new ObjectEventArgs<FieldMetadataItem>(item));
        }
    }
}
