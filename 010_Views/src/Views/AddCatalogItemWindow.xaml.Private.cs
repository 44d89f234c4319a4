/*
 * Copies the dialog's control values back into AddedItem and saves the item to the chosen
 * directory. SetAddedItemData must run before SaveAddedItem, because the save sends mAddedItem as
 * it stands. The text properties trim on read, so surrounding spaces are never stored.
 * SaveAddedItem raises the catalog-added event only when the save reports a change.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Catalog;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class CatalogEvents
    {
        #region Methods

        public void SetAddedItemData()
        {
            this.AddedItem.Name = this.CatalogItemName;
            this.AddedItem.IconName = this.ImageSourceName;
            this.AddedItem.ResultType = this.GetSelectedResultType();

            // These two calls run before mResult is stored on the item.
            mResultView?.Reset();
            mResultControl?.ShowProperties();

            this.AddedItem.Result = mResult;

            this.AddedItem.Description = this.Description;
            this.AddedItem.LongDescription = this.LongDescription;
            // PrepareEdit is called before GetIncludedFields reads the fields that go on the item.
            this.mInputControlPerspective.PrepareEdit();
            this.AddedItem.Fields = this.mInputControlPerspective.GetIncludedFields();

            // When either condition is false, the item's AnalysisView is left as it was.
            if (this.CanOpenAnalysisView && this.IsAnalysisViewVisible)
            {
                this.AddedItem.AnalysisView = this.ViewData;
            }
        }

        private CatalogDirectory SelectedDirectory
        {
            get
            {
                return txtLocation.GetDirectory();
            }
            set
            {
                txtLocation.SetDirectory(value);
            }
        }

        private string CatalogItemName
        {
            get { return this.txtName.Text.Trim(); }
            set { this.txtName.Text = value; }
        }

        private string ImageSourceName
        {
            // This returns null when nothing is selected or the selection is not an ImageListItem,
            // and IsValid then rejects the item.
            get { return (cmbImageName.SelectedItem as ImageListItem)?.Name; }
            // A null or empty name clears the selection instead of looking up an icon.
            set { this.cmbImageName.SelectedItem = string.IsNullOrEmpty(value) ? null : IconLibrary.FindIcon(value); }
        }

        private string Description
        {
            get { return this.txtExpression.Text.Trim(); }
            set { this.txtExpression.Text = value; }
        }

        private string LongDescription
        {
            get { return this.txtLongDescription.Text.Trim(); }
            set { this.txtLongDescription.Text = value; }
        }

        /// <summary>
        /// Asynchronously saves the edited catalog item.
        /// </summary>
        private async Task<bool> SaveAddedItem()
        {
            // OK stays disabled while the save is awaited, so a second click cannot start a second
            // save.
            WpfUtil.EnableControls(false, btnOk);

            bool isChanged = await CatalogOperations.SaveItemAsync(mAddedItem, SelectedDirectory, this);

            WpfUtil.EnableControls(true, btnOk);

            // Subscribers hear about the item only when SaveItemAsync returns true.
            if (isChanged)
            {
                OnCatalogAdded(this, mAddedItem);
            }

            return isChanged;
        }
        #endregion Methods
    }
}
