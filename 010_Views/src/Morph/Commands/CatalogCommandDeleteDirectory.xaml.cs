/*
 * Lets the user edit a delete-directory command's directory path and fail-if-not-exists flag.
 * ShowProperties fills the controls from the command. GetPropertyChanges records each property
 * whose control value differs from the command, with the old and new value. Apply copies both
 * values back. Dispose cancels any pending asset load in the directory control.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Morph.Commands;

partial class CatalogCommandDeleteDirectoryControl
{
    public CatalogCommandDeleteDirectoryControl(CatalogCommandDeleteDirectory command)
        : base(command)
    {
        InitializeComponent();
    }

    public CatalogCommandDeleteDirectory CastedCommand => (CatalogCommandDeleteDirectory)base.GetCommand();

    public override void ShowProperties()
    {
        this.DirectoryPath = this.CastedCommand.DirectoryPath.Clone();
        this.FailIfNotExists = this.CastedCommand.FailIfNotExists;
        // Resizing comes after both values are set so the container measures the filled controls.
        this.SetControlsVisibility();
    }
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!this.DirectoryPath.Equals(this.CastedCommand.DirectoryPath))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteDirectory.DirectoryPath),
                this.CastedCommand.DirectoryPath,
                this.DirectoryPath);
        }
        
        // The static object.Equals compares the two booleans by value, not by reference.
        if (!Equals(this.FailIfNotExists, this.CastedCommand.FailIfNotExists))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandDeleteDirectory.FailIfNotExists),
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
        this.CastedCommand.DirectoryPath = this.DirectoryPath;
        this.CastedCommand.FailIfNotExists = this.FailIfNotExists;
    }

    public override void Dispose()
    {
        // Stops an asset load still running in the directory control after the panel is gone.
        this.ctlDirectory.CancelPendingLoad();
    }

    /// <summary>
    /// Binding passes the action's first input to the directory control along with the asset.
    /// </summary>
    private CatalogAssetDefinition DirectoryPath
    {
        get => this.ctlDirectory.Asset;
        set => this.ctlDirectory.BindAsset(
            value, 
            this.GetFirstInput());
    }

    private bool FailIfNotExists
    {
        // Selected index 0 reads as true. Index 1, or no selection (-1), reads as false.
        get => this.rsFailureOption.SelectedIndex == 0;
        set => this.rsFailureOption.SelectedIndex = value ? 0 : 1;
    }
}
