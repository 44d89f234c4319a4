/*
 * Provides a WPF editor for a catalog command that adds or updates an item's fields from columns
 * of the action's input. ShowProperties loads the item, the three checkboxes and the three column
 * names. It then fills each column combo with the known column names of the first input and sets
 * which combos are visible. GetPropertyChanges records each of the seven properties that differs
 * from the command, and Apply writes them back. Toggling a checkbox shows or hides its combo and
 * resizes the host container. Dispose cancels any pending item load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Commands;


namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for CatalogCommandAddOrUpdateFieldsControl.xaml
    /// </summary>
    internal partial class CatalogCommandAddOrUpdateFieldsControl : CatalogCommandControl2
    {
        public CatalogCommandAddOrUpdateFieldsControl(CatalogCommandAddOrUpdateFields command)
            :base(command)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the command as the concrete command class type.
        /// </summary>
        /// <value>The Command.</value>
        public CatalogCommandAddOrUpdateFields CastedCommand
        {
            get { return (CatalogCommandAddOrUpdateFields)this.GetCommand(); }
        }

        public override void ShowProperties()
        {
            // The asset control gets a clone, so its edits do not touch the command's Item before
            // Apply.
            this.ItemPath = this.CastedCommand.Item.Clone();

            this.UseDescription = CastedCommand.UseDescriptionColumn;
            this.UseIsOptional = CastedCommand.UseIsOptionalColumn;
            this.IsOptionalColName = this.CastedCommand.IsOptionalColumnName;
            this.DesciptionColName = CastedCommand.DescriptionsColumnName;
            this.FieldNamesColName = CastedCommand.FieldNameColumnName;
            this.DeleteNotOnList = this.CastedCommand.DeleteItemFieldsNotOnList;

            // Each combo is filled from the first input's known column names, and the command's
            // stored column name is passed with them. FirstInput is asserted non-null here, so an
            // action without input would fail at this point.
            this.cboFieldNames.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.Action.FirstInput!, this.CastedCommand.FieldNameColumnName), this.CastedCommand.FieldNameColumnName, false);
            this.cboDescriptions.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.Action.FirstInput!, this.CastedCommand.DescriptionsColumnName), this.CastedCommand.DescriptionsColumnName, false);
            this.cboIsOptional.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.Action.FirstInput!, this.CastedCommand.IsOptionalColumnName), this.CastedCommand.IsOptionalColumnName, false);

            // Runs last so the checkboxes set above decide which combos are visible.
            this.SetControlsVisibility();
        }

        /// <summary>
        /// Compares seven properties, adding one entry per difference with the command's value as
        /// old and the control's as new. Example: changing only the description column adds just a
        /// DescriptionsColumnName entry.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (this.ItemPath.Equals(this.CastedCommand.Item) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.Item), this.CastedCommand.Item, this.ItemPath); }
           
            if (this.FieldNamesColName.Equals(this.CastedCommand.FieldNameColumnName) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.FieldNameColumnName), this.CastedCommand.FieldNameColumnName, this.FieldNamesColName); }
            if (this.DesciptionColName.Equals(this.CastedCommand.DescriptionsColumnName) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.DescriptionsColumnName), this.CastedCommand.DescriptionsColumnName, this.DesciptionColName); }
            if (this.IsOptionalColName.Equals(this.CastedCommand.IsOptionalColumnName) == false) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.IsOptionalColumnName), this.CastedCommand.IsOptionalColumnName, this.IsOptionalColName); }

            if (this.UseDescription != this.CastedCommand.UseDescriptionColumn) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.UseDescriptionColumn), this.CastedCommand.UseDescriptionColumn, this.UseDescription); }
            if (this.UseIsOptional != this.CastedCommand.UseIsOptionalColumn) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.UseIsOptionalColumn), this.CastedCommand.UseIsOptionalColumn, this.UseIsOptional); }
            if (this.DeleteNotOnList != this.CastedCommand.DeleteItemFieldsNotOnList) { propertyChanges.AddItem(this.CastedCommand, nameof(CatalogCommandAddOrUpdateFields.DeleteItemFieldsNotOnList), this.CastedCommand.DeleteItemFieldsNotOnList, this.DeleteNotOnList); }
        }

        /// <summary>
        /// The descriptions combo is visible only while its checkbox is checked, and the
        /// is-optional combo likewise. Example: unchecking Use descriptions hides cboDescriptions,
        /// after which the container is resized to fit.
        /// </summary>
        private void SetControlsVisibility()
        {
            WpfUtil.SetVisibility(this.UseDescription, this.cboDescriptions);
            WpfUtil.SetVisibility(this.UseIsOptional, this.cboIsOptional);
            this.GetActionContainer().Resize();
        }

        public override void Apply()
        {
            this.CastedCommand.Item = this.ItemPath;
            // The combos' SelectedValue is read directly here, the same values the ColName
            // properties return.
            this.CastedCommand.FieldNameColumnName = this.cboFieldNames.SelectedValue;
            this.CastedCommand.UseDescriptionColumn = this.UseDescription;
            this.CastedCommand.DescriptionsColumnName = this.cboDescriptions.SelectedValue;
            this.CastedCommand.UseIsOptionalColumn = this.UseIsOptional;
            this.CastedCommand.IsOptionalColumnName = this.cboIsOptional.SelectedValue;
            this.CastedCommand.DeleteItemFieldsNotOnList = DeleteNotOnList;
        }

        /// <summary>
        /// Stops any load the item control still has running when the editor is disposed.
        /// </summary>
        public override void Dispose()
        {
            this.ctlItemPath.CancelPendingLoad();
        }

        #region Properties

        /// <summary>
        /// Gets the Item path as concrete CatalogAssetDefinition instance.
        /// </summary>
        private Morph.CSContracts.Actions.CatalogAssetDefinition ItemPath
        {
            get { return this.ctlItemPath.Asset; }
            set
            {
                // The first input is passed with the asset so the item control can bind against
                // its columns.
                this.ctlItemPath.BindAsset(value, this.GetFirstInput());
            }
        }

        /// <summary>
        /// Gets the column names FieldNames as concrete string instance.
        /// </summary>
        private string FieldNamesColName
        {
            get { return this.cboFieldNames.SelectedValue; }
            set { this.cboFieldNames.SelectedValue = value; }
        }
        /// <summary>
        /// Gets the column names  FieldDescription as concrete quoted string instance.
        /// </summary>
        private string DesciptionColName
        {
            get { return this.cboDescriptions.SelectedValue; }
            set { this.cboDescriptions.SelectedValue = value; }
        }

        /// <summary>
        /// Gets or sets whether the UseDescription property is set for the command..
        /// </summary>
        private bool UseDescription
        {
            // An indeterminate checkbox (IsChecked null) reads as false.
            get { return this.chkUseDescriptions.IsChecked.GetValueOrDefault(); }
            set { this.chkUseDescriptions.IsChecked = value; }
        }
        /// <summary>
        /// Gets or sets whether the UseIsOptional property is set for the command..
        /// </summary>
        private bool UseIsOptional
        {
            get { return this.chkUseIsOptional.IsChecked.GetValueOrDefault(); }
            set { this.chkUseIsOptional.IsChecked = value; }
        }

        /// <summary>
        /// Gets the column names IsRequired as concrete quoted string instance.
        /// </summary>
        private string IsOptionalColName
        {
            get { return this.cboIsOptional.SelectedValue; }
            set { this.cboIsOptional.SelectedValue = value; }
        }

        /// <summary>
        /// Gets or sets whether the DeleteNotOnList property is set for the command..
        /// </summary>
        private bool DeleteNotOnList
        {
            get { return this.chkDeleteNotOnList.IsChecked.GetValueOrDefault(); }
            set { this.chkDeleteNotOnList.IsChecked = value; }
        }
     
        #endregion

        #region "Events"
        /// <summary>
        /// Recomputes combo visibility whenever one of the checkboxes changes.
        /// </summary>
        private void ChkChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetControlsVisibility();
        }
        #endregion
    }
}
