/*
 * Shows a grid of field items beside a detail pane and lets the user include excluded fields, add
 * a new uniquely named field, delete selected fields after confirming, and step between items. The
 * grid draws each row through index-based callbacks that read fields_, so every callback first
 * checks that the list is non-empty and the index is in range. LoadFields merges a field
 * collection with a dataset's fields and hands the result to SetFieldItems, which binds the grid
 * and the controller. Actions that change selection or the list first commit any pending edit with
 * TryBeginChange followed by EndChange, and give up when the controller refuses.
 * SetButtonVisibility recomputes panels, buttons and status text after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.Catalog.FieldControls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class FieldSelectionView : UserControl
    {
        /// <summary>
        /// The list bound to the grid; null until SetFieldItems runs, which is why the row
        /// callbacks test it before indexing.
        /// </summary>
        private FieldListItemCollection fields_;

        public FieldSelectionView()
        {
            // InitializeComponent creates the named elements from markup, so it must come before
            // Initialize and the grid setup that use fieldGrid.
            this.InitializeComponent();
            this.Initialize();
            this.host.AttachFieldGrid(this.fieldGrid);
            // Lets the host commit a pending detail edit through the same begin/end sequence the
            // view uses.
            this.host.SetCommitEditCallback(this.TryCommitEdit);
            // Returns a one-element array per row: the error icon for a missing item, otherwise
            // null. IsBetween is inclusive on both ends, so with 3 items indexes 0 to 2 qualify
            // and index 3 gets no icon.
            this.fieldGrid.SetImages(
                (int index) =>
                {
                    ImageSource imageSource = null;
                    if (!CollectionUtil.IsListNullOrEmpty(this.fields_) && NumberUtil.IsBetween(index, 0, this.fields_.Count - 1, true, true) && this.fields_[index].IsMissing)
                    {
                        imageSource = ResourceImages.GetImageSource("Images/Error16x16.png");
                    }
                    return new ImageSource[] { imageSource };
                });
            // A tool tip only for missing items; every other row, or an out-of-range index, gets
            // an empty string.
            this.fieldGrid.SetItemToolTips(
                (int index, int column) =>
                {
                    // Tool tip for a missing field:
                    if (!CollectionUtil.IsListNullOrEmpty(this.fields_) && NumberUtil.IsBetween(index, 0, this.fields_.Count - 1, true, true) && this.fields_[index].IsMissing)
                    {
                        return Localizer.Localize("This field was detected in the data, but it is not specified in the field list. It will be ignored.");
                    }

                    return string.Empty;
                });
            // Excluded items get the disabled-item brush from resources; included items and
            // out-of-range indexes get null.
            this.fieldGrid.SetForegrounds((int index) =>
            {
                // Brush for a field that is not included
                if (!CollectionUtil.IsListNullOrEmpty(this.fields_) && NumberUtil.IsBetween(index, 0, this.fields_.Count - 1, true, true) && !this.fields_[index].IsIncluded)
                {
                    return (Brush)this.FindResource("ListBoxTextBrush_DisabledItem");
                }
                else
                {
                    return null;
                }
            });
            // Excluded items are drawn in italics, matching the disabled brush above.
            this.fieldGrid.SetFontStyles((int index) =>
            {
                // "Italic" for a field that is not included
                if (!CollectionUtil.IsListNullOrEmpty(this.fields_) && NumberUtil.IsBetween(index, 0, this.fields_.Count - 1, true, true) && !this.fields_[index].IsIncluded)
                {
                    return FontStyles.Italic;
                }
                else
                {
                    return FontStyles.Normal;
                }
            });
        }

        #region Private Methods

        private void FieldSelectionView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Widest the list column may be while the detail column keeps its MinWidth. Example:
            // new width 800, gutter 5, detail minimum 300 gives 495; Math.Max keeps it at 0 when
            // the control is narrower than gutter plus detail minimum.
            double oldMaxWidth = Math.Max(0, e.NewSize.Width - this.gutterColumn.ActualWidth - this.detailColumn.MinWidth);
            // If the list is being resized because the containing window was resized, we must first set the MaxWidth:
            this.listColumn.MaxWidth = oldMaxWidth;
            // If the new widths of the containing window's contents are so large they won't fit, resize the Grid column:
            if (e.NewSize.Width < (this.listColumn.ActualWidth + this.gutterColumn.ActualWidth + this.detailColumn.MinWidth))
            {
                this.listColumn.Width = new GridLength(oldMaxWidth);
            }
        }

        /// <summary>
        /// Returns the controller's answer; callers treat false as the signal to abandon what they
        /// were about to do.
        /// </summary>
        public bool TryBeginChange(Action postAction)
        {
            return this.controller.StartEditItem(postAction);
        }

        public void EndChange()
        {
            this.controller.StopEditItem();
        }

        /// <summary>
        /// Each GetSelectedItems call builds a fresh list from the grid. The status text shows for
        /// zero or several selected items, the single-field panel for exactly one, and the
        /// excluded-fields panel only when at least one item is selected and all of them are
        /// excluded.
        /// </summary>
        private void SetButtonVisibility()
        {
            WpfUtil.SetVisibility(this.GetSelectedItems().Count == 0 || this.GetSelectedItems().Count > 1, this.statusText);
            WpfUtil.SetVisibility(this.GetSelectedItems().Count == 1, this.singleFieldPanel);
            WpfUtil.SetVisibility(this.AllCheckboxesUnchecked(), this.excludedFieldsPanel);

            // Update the detail pane now regardless of whether the current selection was caused by this method:
            this.controller.UpdateSelectedItemDetailPane(this.AllCheckboxesUnchecked());

            WpfUtil.EnableControls(this.PreviousItemActionButtonIsAllowed(), this.moveUpButton);
            WpfUtil.EnableControls(this.NextItemActionButtonIsAllowed(), this.moveDownButton);
            WpfUtil.EnableControls(this.CurrentItemNotNull(), this.removeButton);
            // Enabled with no selection, an all-excluded selection or an all-included selection; a
            // mixed selection, such as one included and one excluded item, disables it.
            WpfUtil.EnableControls(this.GetSelectedItems().Count == 0 || this.AllCheckboxesUnchecked() || this.AllCheckboxesChecked(), this.addOrIncludeButton);
            WpfUtil.EnableControls(this.fields_.HasNotIncluded, this.includeAllButton);

            // Runs after the local controls are set so the host sees the current selection state.
            this.host.UpdateEnabledStatusAndConditions();

            // The null check comes first, so an empty selection gets the prompt rather than the
            // multi-selection text.
            if (this.GetSelectedItem() == null)
            {
                this.statusText.Text = "If you have a field in the list, select it here. Then you can change its panel or add a new field to the list.";
            }
            else if (this.GetSelectedItems().Count > 1)
            {
                this.statusText.Text = "You have more than one field selected. Select a single field to edit its settings, or use the field list controls to apply updates to the selected fields.";
            }
            else
            {
                this.statusText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Handed to the host: beginning and ending an edit at once commits whatever is pending;
        /// false means the controller refused.
        /// </summary>
        private bool TryCommitEdit()
        {
            if (this.TryBeginChange(null))
            {
                this.EndChange();
                return true;
            }
            return false;
        }

        private void Initialize()
        {
            // The item type is set before the single 200-wide text column is added.
            this.fieldGrid.SetItemType(typeof(FieldListItem));
            this.fieldGrid.Columns.Add(new TextGridColumn(LocalizedText.Get(-1438998993), LocalizedText.Get(-1438913025), 200d));
            // The CanChangeSelection handler can veto a selection change by returning false.
            this.fieldGrid.CanChangeSelection += this.OnFieldListBoxItemChangesLost;
            this.fieldGrid.SelectedItemChanged += this.FieldListBox_SelectionChanged;
        }

        /// <summary>
        /// Keeps the current selection when the pending edit cannot be committed; the index
        /// argument is ignored.
        /// </summary>
        private bool OnFieldListBoxItemChangesLost(int unused)
        {
            if (this.TryBeginChange(null))
            {
                EndChange();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the selected item's Field to the controller, or null when nothing is selected or
        /// the item has no Field, then refreshes the controls.
        /// </summary>
        private void FieldListBox_SelectionChanged()
        {
            if (this.GetSelectedItem() != null && this.GetSelectedItem().Field != null)
            {
                this.controller.SetEditedItemValueIfExternalSelectionIsChanging(this.GetSelectedItem().Field);
            }
            else
            {
                this.controller.SetEditedItemValueIfExternalSelectionIsChanging(null);
            }
            this.SetButtonVisibility();
        }

        #region Event Handlers

        private void FieldListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.DeleteSelectedField();

                // Marked handled so the Delete key is not processed further after the deletion.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Includes the selected items if none of them is included, otherwise adds a new field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void allItems_checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (this.AllCheckboxesUnchecked())
            {
                this.IncludeSelectedFields();
                return;
            }
            // Reached when nothing is selected or any selected item is already included.
            this.CreateDefaultField();
        }

        private void clearAllItems_btn_Click(object sender, RoutedEventArgs e)
        {
            // Includes every field that is not yet included.
            this.IncludeAllFields();
        }

        private void DeleteField_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteSelectedField();
        }

        #endregion Event Handlers

        private bool CurrentItemNotNull()
        {
            return this.fieldGrid.GetSelectedItem() != null;
        }

        private void CreateDefaultField()
        {
            try
            {
                // A pending edit only needs committing when something is selected; with no
                // selection the method goes straight on.
                if (this.GetSelectedItem() != null && !this.TryBeginChange(null))
                {
                    return;
                }
                this.EndChange();
                // The name is made unique against the existing field names, starting from a
                // localized base name.
                FieldListItem newItem = new FieldListItem(new Field() { FieldName = ContractsUtil.GetUniqueName(LocalizedText.Get(-1438998844), this.fields_.FieldNames, false) });
                this.fieldGrid.AddItem(newItem, true, true, true, true);
                // The new item is added to the grid and editing starts on it at once.
                this.fieldGrid.StartEditCurrentItem();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        /// <summary>
        /// Includes all the selected FieldListItems when none of them is included.
        /// </summary>
        private void IncludeSelectedFields()
        {
            try
            {
                // Does nothing unless at least one item is selected and every selected item is
                // excluded.
                if (!this.AllCheckboxesUnchecked())
                {
                    return;
                }

                foreach (var item in this.GetSelectedItems())
                {
                    item.IsIncluded = true;
                }

                // Update ListView after selected items have changed:
                this.fieldGrid.RefreshListViewItems();
                this.SetButtonVisibility();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void IncludeAllFields()
        {
            try
            {
                // Nothing to do when every field is already included.
                if (!this.fields_.HasNotIncluded)
                {
                    return;
                }

                foreach (FieldListItem item in this.fields_.NotIncludedItems)
                {
                    item.IsIncluded = true;
                }

                this.fieldGrid.RefreshListViewItems();
                this.SetButtonVisibility();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void DeleteSelectedField()
        {
            // Nothing happens without a current item in the grid.
            if (!this.CurrentItemNotNull())
            {
                return;
            }

            try
            {
                List<FieldListItem> selectedItems = this.GetSelectedItems();
                // One selected item is named in the prompt; several are counted instead.
                string message = selectedItems.Count == 1
                    ? string.Format(LocalizedText.Get(-1438998724), this.GetSelectedItem().FieldName)
                    : string.Format(LocalizedText.Get(-1438998840), selectedItems.Count);
                if (ErrorReporter.Confirm(message, this))
                {
                    // Items are removed only when the user confirms; the refresh below runs either
                    // way.
                    foreach (FieldListItem item in selectedItems)
                    {
                        this.fieldGrid.RemoveItem(item, false);
                    }
                }

                // Recomputed because deleting missing items can clear the grid's missing flag.
                this.fieldGrid.HasMissing = this.fields_.HasMissing;
                this.fieldGrid.RefreshListViewItems();
                this.SetButtonVisibility();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private bool PreviousItemActionButtonIsAllowed()
        {
            // Example: with 4 items, index 0 disables moving up.
            return !CollectionUtil.IsListNullOrEmpty(this.fields_) && this.fieldGrid.CurrentItemIndex() > 0;
        }

        private bool NextItemActionButtonIsAllowed()
        {
            // Example: with 4 items, index 3 disables moving down.
            return !CollectionUtil.IsListNullOrEmpty(this.fields_) && this.fieldGrid.CurrentItemIndex() < this.fields_.Count - 1;
        }

        private void PreviousFieldAction()
        {
            // The pending edit is committed before moving to the neighbouring item.
            if (this.PreviousItemActionButtonIsAllowed() && this.TryBeginChange(null))
            {
                this.EndChange();
                this.fieldGrid.MoveToItem(this.fields_[this.fieldGrid.CurrentItemIndex() - 1]);
            }
        }

        private void NextFieldAction()
        {
            if (this.NextItemActionButtonIsAllowed() && this.TryBeginChange(null))
            {
                this.EndChange();
                this.fieldGrid.MoveToItem(this.fields_[this.fieldGrid.CurrentItemIndex() + 1]);
            }
        }

        private void PreviousItemActionButton_Click(object sender, RoutedEventArgs e)
        {
            this.PreviousFieldAction();
        }

        private void NextNetFieldActionButton_Click(object sender, RoutedEventArgs e)
        {
            this.NextFieldAction();
        }

        // True if all of the selected items' IsIncluded == true

        private bool AllCheckboxesChecked()
        {
            // False for an empty selection, so no selection counts as neither all included nor all
            // excluded.
            if (this.GetSelectedItems().Count >= 1)
            {
                return this.GetSelectedItems().All((FieldListItem item) => item.IsIncluded);
            }

            return false;
        }

        #region Public Methods

        public FieldListItemCollection GetFieldItems()
        {
            return this.fields_;
        }

        public void SetFieldItems(FieldListItemCollection fields)
        {
            // fields_ is stored before binding and before SetButtonVisibility, which reads it.
            this.fields_ = fields;
            this.fieldGrid.InitItemsDataSource(this.fields_);
            // The controller receives only the included fields.
            this.controller.SetIncludedFields(this.fields_.IncludedFields);
            this.SetButtonVisibility();
        }

        /// <summary>
        /// True if all selected Fields are not included
        /// </summary>
        /// <returns></returns>
        private bool AllCheckboxesUnchecked()
        {
            // Like AllCheckboxesChecked, this is false when nothing is selected.
            if (this.GetSelectedItems().Count >= 1)
            {
                // If any of them have the "Included" (checked) then return false, else return true
                return this.GetSelectedItems().All((FieldListItem item) => !item.IsIncluded);
            }

            return false;
        }

        public FieldCollection GetIncludedFields()
        {
            // Null when no fields have been loaded yet.
            if (this.fields_ == null)
            {
                return null;
            }

            return this.fields_.IncludedFields;
        }

        public void LoadFields(FieldCollection fields, Morph.FSContracts.Dataset datSet)
        {
            FieldListItemCollection progressItemList = new FieldListItemCollection(fields);

            // Without a dataset, or with an empty one, nothing is marked missing or appended.
            // Example: fields A and B against dataset fields B and C mark A missing and append C.
            if (datSet != null && datSet.Fields.Length != 0)
            {
                // Set any fields in the current fields that aren't in the dataset, to "missing":
                for (int i = 0; i <= progressItemList.Count - 1; i++)
                {
                    // IsNone means the dataset has no field with this item's name.
                    if (Morph.FSContracts.OptionExt.IsNone(datSet.FindField(progressItemList[i].FieldName)))
                    {
                        progressItemList[i].IsMissing = true;
                    }
                }
                // Set new fields that are found in the dataset but not the current fields:
                for (int i = 0; i <= datSet.Fields.Length - 1; i++)
                {
                    // The list grows as items are added, so a name repeated in the dataset is
                    // appended only once.
                    if (progressItemList.FindFieldListItem(datSet.Fields[i].Name) == null)
                    {
                        progressItemList.Add(new FieldListItem(datSet.Fields[i].Name));
                    }
                }
            }

            // The grid's missing flag is set before the list is bound.
            this.fieldGrid.HasMissing = progressItemList.HasMissing;

            this.SetFieldItems(progressItemList);
        }

        public int GetSelectedIndex()
        {
            return this.fieldGrid.CurrentItemIndex();
        }

        public void SetSelectedIndex(int newTcFieldsIndex)
        {
            this.fieldGrid.SetCurrentItemIndex(newTcFieldsIndex);
        }

        public List<FieldListItem> GetSelectedItems()
        {
            // A new list on every call, cast from the grid's selected items.
            return this.fieldGrid.GetFieldListBoxSelectedItems().Cast<FieldListItem>().ToList();
        }

        public FieldListItem GetSelectedItem()
        {
            // Null when nothing is selected or the selected object is not a FieldListItem.
            return this.fieldGrid.GetSelectedItem() as FieldListItem;
        }

        public void SelectItem(FieldListItem fieldSetting)
        {
            this.fieldGrid.SetCurrentItem(fieldSetting);
            // Refreshes the controls because a programmatic selection may not raise the grid's
            // selection event.
            this.SetButtonVisibility();
        }

        public string GetLeftColumnWidth()
        {
            return ConfigurationUtil.GridLengthToString(this.listColumn.Width);
        }

        public void SetLeftColumnWidth(string settings)
        {
            // The width is assigned only inside the callback that ConfigurationUtil invokes with
            // the parsed length.
            ConfigurationUtil.SetGridLengthFromString(settings, (GridLength gridLength) => { this.listColumn.Width = gridLength; });
        }

        #endregion Public Methods

        #endregion Private Methods
    }
}
