/*
 * Lets the user edit a delete-item command's item path and fail-if-not-exists flag. ShowProperties
 * loads both values into the controls. GetPropertyChanges records each value that differs from the
 * command, with the old and new value. Apply writes both back. Dispose cancels a pending asset
 * load in the item control.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Morph.Commands;

partial class CatalogCommandDeleteItemControl
{
    public CatalogCommandDeleteItemControl(CatalogCommandDeleteItem command)
        : base(command)
    {
        InitializeComponent();
    }

    public CatalogCommandDeleteItem CastedCommand => (CatalogCommandDeleteItem)base.GetCommand();

    public override void ShowProperties()
    {
        this.ItemPath = this.CastedCommand.ItemPath.Clone();
        this.FailIfNotExists = this.CastedCommand.FailIfNotExists;
        // Resizing follows the value assignments so the container lays out the filled controls.
        this.SetControlsVisibility();
    }
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!this.ItemPath.Equals(this.CastedCommand.ItemPath))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteItem.ItemPath),
                this.CastedCommand.ItemPath,
                this.ItemPath);
        }
        
        // The static object.Equals compares the two booleans by value.
        if (!Equals(this.FailIfNotExists, this.CastedCommand.FailIfNotExists))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteItem.FailIfNotExists),
                this.CastedCommand.FailIfNotExists,
                this.FailIfNotExists);
        }
    }

    private void SetControlsVisibility()
    {
        this.GetActionContainer().Resize();
    }

    public override void Apply()
    {
        this.CastedCommand.ItemPath = this.ItemPath;
        this.CastedCommand.FailIfNotExists = this.FailIfNotExists;
    }

    public override void Dispose()
    {
        // Cancels an asset load the item control may still be running.
        this.ctlItem.CancelPendingLoad();
    }

    private CatalogAssetDefinition ItemPath
    {
        get => this.ctlItem.Asset;
        // Binding also passes the action's first input to the item control.
        set => this.ctlItem.BindAsset(
            value, 
            this.GetFirstInput());
    }

    private bool FailIfNotExists
    {
        get => this.rsFailureOption.SelectedIndex == 0;
        // Index 0 means fail and index 1 means don't fail. Any other index, such as -1 with
        // nothing selected, reads as false.
        set => this.rsFailureOption.SelectedIndex = value ? 0 : 1;
    }
}
