/*
 * Lets the user edit a create-directory command. ShowProperties loads the command's parent path,
 * directory name and fail-if-exists flag into the controls. GetPropertyChanges compares the
 * controls with the command and records each property that differs, with its old and new value.
 * Apply writes the control values back to the command. The private properties are the only link
 * between those members and the controls.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Morph.Commands;

partial class CatalogCommandCreateDirectoryControl
{
    public CatalogCommandCreateDirectoryControl(CatalogCommandCreateDirectory command)
        : base(command)
    {
        InitializeComponent();
        
        this.ctlItemName.HideListOption();
    }

    /// <summary>
    /// The cast throws if the base holds a command of another type, so the constructor's parameter
    /// type is what keeps it valid.
    /// </summary>
    public CatalogCommandCreateDirectory CastedCommand => (CatalogCommandCreateDirectory)base.GetCommand();

    public override void ShowProperties()
    {
        this.ItemLocation = this.CastedCommand.ParentPath.Clone();
        this.FailIfExists = this.CastedCommand.FailIfExists;
        this.ItemName = this.CastedCommand.DirectoryName.Clone();
        // Runs last so the container resizes after every control holds its value.
        this.SetControlsVisibility();
    }
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!this.ItemLocation.Equals(this.CastedCommand.ParentPath))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandCreateDirectory.ParentPath),
                this.CastedCommand.ParentPath,
                this.ItemLocation);
        }
        
        if (!this.ItemName.Equals(this.CastedCommand.DirectoryName))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandCreateDirectory.DirectoryName),
                this.CastedCommand.DirectoryName,
                this.ItemName);
        }
        
        // The static object.Equals compares the two booleans by value.
        if (!Equals(this.FailIfExists, this.CastedCommand.FailIfExists))
        {
            propertyChanges.AddItem(
                this.CastedCommand,
                nameof(CatalogCommandCreateDirectory.FailIfExists),
                this.CastedCommand.FailIfExists,
                this.FailIfExists);
        }
    }

    private void SetControlsVisibility()
    {
        this.GetActionContainer().Resize();
    }

    public override void Apply()
    {
        // Reads the asset from the path control directly, which is the same value the ItemLocation
        // getter returns.
        this.CastedCommand.ParentPath = this.ctlParentPath.Asset;
        this.CastedCommand.DirectoryName = this.ItemName.Clone();
        this.CastedCommand.FailIfExists = this.FailIfExists;
    }

    public override void Dispose()
    {
        this.ctlParentPath.CancelPendingLoad();
    }

    /// <summary>
    /// The getter and setter both go through ctlParentPath. Binding also receives the action's
    /// first input.
    /// </summary>
    private CatalogAssetDefinition ItemLocation
    {
        get => this.ctlParentPath.Asset;
        set => this.ctlParentPath.BindAsset(
            value, 
            this.GetFirstInput());
    }
    
    private TypifiedText ItemName
    {
        get => this.ctlItemName.TypifiedText;
        set => this.ctlItemName.SetValueWithColumns(
            value, 
            this.GetFirstInput());
    }

    /// <summary>
    /// Radio index 0 means fail and index 1 means do not fail. Any other index, including -1 when
    /// nothing is selected, reads as false.
    /// </summary>
    private bool FailIfExists
    {
        get => this.rsFailureOption.SelectedIndex == 0;
        set => this.rsFailureOption.SelectedIndex = value ? 0 : 1;
    }
}
