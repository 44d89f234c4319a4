/*
 * Edits an item-rename command. ShowProperties fills the item picker, new-name field and overwrite
 * selector from the command, GetPropertyChanges records every field the form has changed as an
 * old/new pair, and Apply copies the form values onto the command. The controls are the only
 * state, so each property reads them live. Dispose cancels a pending load in the item picker.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

// ReSharper disable once CheckNamespace
namespace Morph.Commands;

/// <summary>
/// Interaction logic for CatalogCommandRenameItemControl.xaml
/// </summary>
internal partial class CatalogCommandRenameItemControl
{
    public CatalogCommandRenameItemControl(CatalogCommandRenameItem command)
        : base(command)
    {
        InitializeComponent();
        ctlNewName.HideListOption();
    }

    public CatalogCommandRenameItem CastedCommand => (CatalogCommandRenameItem) this.GetCommand();

    public override void ShowProperties()
    {
        ItemPath = CastedCommand.ItemPath.Clone();
        OverwriteBehavior = CastedCommand.OverwriteBehavior;
        NewName = CastedCommand.NewName.Clone();
            
        SetControlsVisibility();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!ItemPath.Equals(CastedCommand.ItemPath))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ItemPath), CastedCommand.ItemPath, ItemPath);

        if (!NewName.Equals(CastedCommand.NewName))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.NewName), CastedCommand.NewName, NewName);

        if (OverwriteBehavior != CastedCommand.OverwriteBehavior)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.OverwriteBehavior), CastedCommand.OverwriteBehavior, OverwriteBehavior);
    }

    /// <summary>
    /// Despite its name it only asks the action container to resize after the fields are filled.
    /// </summary>
    private void SetControlsVisibility()
    {
        GetActionContainer().Resize();
    }

    public override void Apply()
    {
        CastedCommand.ItemPath = ItemPath;
        CastedCommand.NewName = NewName.Clone();
        CastedCommand.OverwriteBehavior = OverwriteBehavior;
    }

    public override void Dispose()
    {
        ctlItem.CancelPendingLoad();
    }

    #region Properties

    private CatalogAssetDefinition ItemPath
    {
        get => ctlItem.Asset;
            
        set => ctlItem.BindAsset(value, GetFirstInput());
    }

    private TypifiedText NewName
    {
        get => ctlNewName.TypifiedText;
            
        set => ctlNewName.SetValueWithColumns(value, GetFirstInput());
    }

    private CatalogCommandOverwriteBehavior OverwriteBehavior
    {
        // The selected index is cast straight to the enum, so the option order in the selector
        // must match the enum's numeric values: index 2 becomes the member whose value is 2.
        // Casting an index with no matching member gives an undefined enum value rather than an
        // exception.
        get => (CatalogCommandOverwriteBehavior) rsFailureOption.SelectedIndex;
        set => rsFailureOption.SelectedIndex = (int) value;
    }

    #endregion

}
