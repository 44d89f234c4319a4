/*
 * Fills the catalog item dialog from its item and checks the user's input before a save.
 * LoadParent copies AddedItem into the controls while mIsLoading is set; cmbType_SelectionChanged
 * skips its work while that flag is true. LoadParent then builds the result view, the result tab
 * and the input fields itself. IsValid runs its checks in a fixed order: name, icon, result view,
 * result control, then input controls. It stops at the first failure, and the failing part gets a
 * callback that switches to the tab holding the bad input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class CatalogEvents
    {
        #region Methods

        /// <summary>
        /// mIsLoading stays true across the await below, so the flag covers every control change
        /// made after the directory arrives.
        /// </summary>
        public async void LoadParent()
        {
            this.mIsLoading = true;

            // A null ParentId leaves no directory selected. Otherwise the parent directory is
            // fetched before any control is filled.
            this.SelectedDirectory = this.AddedItem.ParentId == null ? null : await CatalogOperations.GetDirectoryAsync(this.AddedItem.ParentId.Value, this, null, null, null, null);
            this.txtName.Text = AddedItem.Name;
            this.ImageSourceName = AddedItem.IconName;
            this.SetSelectedResultType(AddedItem.ResultType);
            this.txtExpression.Text = AddedItem.Description;
            this.txtLongDescription.Text = AddedItem.LongDescription;

            // This must run before CreateResultTab, which reads mResultViewTabItem to choose the
            // index of the result tab.
            this.SelectResultViewForResultType();
            this.relatedItemsEditor.SetItem(this.AddedItem);
            this.mInputControlPerspective.LoadFields(this.AddedItem.Fields, this.Dataset);
            this.CreateResultTab();

            this.LoadDataGrid();

            this.mIsLoading = false;
        }

        private bool IsValid()
        {
            if (!this.txtName.ValidateInput(ResourceStrings.ResolveString(548657559), false, null, false))
                return false;

            // Check that image name has a value.
            if (string.IsNullOrEmpty(this.ImageSourceName))
            {
                this.cmbImageName.Focus();

                // Display an error message.
                MessageDialogs.ShowError(Morph.Properties.Resources.Catalog_ImageNameEmpty, this.cmbImageName);

                return false;
            }

            // Each check is given a callback, so a failing part can bring its own tab to the front
            // before false is returned.
            if (mResultView != null && !mResultView.TryRun(this.SelectResultViewTab))
            {
                return false;
            }

            if (mResultControl?.Validate(this.SelectResultTab) == false)
            {
                return false;
            }

            // Only an explicit false fails validation here.
            if (mInputControlPerspective.TryRunAction(() => this.tcmView.SelectedItem = this.tabtabInputControls) == false)
            {
                return false;
            }

            return true;
        }

        private void SelectResultViewTab()
        {
            // When the result view sits inline in the grid, mResultViewTabItem is null and the
            // general tab holds it instead.
            this.tcmView.SelectedItem = this.mResultViewTabItem ?? this.tabGeneral;
        }

        private void SelectResultTab()
        {
            if (this.mResultTabItem != null)
            {
                this.tcmView.SelectedItem = this.mResultTabItem;
            }
        }

        private void LoadDataGrid()
        {
            // The input controls tab is hidden for workflow, metric, state and remote folder
            // result types, and shown for every other type.
            WpfUtil.SetVisibility(!CatalogResultBase.IsWorkflow(GetSelectedResultType())
                                    && !CatalogResultBase.IsMetric(GetSelectedResultType())
                                    && !CatalogResultBase.IsState(GetSelectedResultType())
                                    && !CatalogResultBase.IsRemoteFolder(GetSelectedResultType()),
                                  tabtabInputControls);

            WpfUtil.SetVisibility(CanOpenAnalysisView, tglAnalysisViewVisibility);
        }

        private CatalogResultType GetSelectedResultType()
        {
            return cmbResultType.SelectedEnumValue<CatalogResultType>();
        }

        private void SetSelectedResultType(CatalogResultType value)
        {
            cmbResultType.SelectedValue = value;
        }
        #endregion Methods
    }
}
