/*
 * Edits a command that updates an asset's short and long descriptions. Two check boxes choose
 * which descriptions are updated; SetAvailabilityOfControls enables only the text fields whose box
 * is ticked and resizes the container, and it runs on load and again from ChkChanged.
 * ShowProperties loads the command into the form, GetPropertyChanges reports the differences,
 * counting description text only for ticked parts, and Apply writes every form value back. Dispose
 * cancels any pending load in the item picker.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

// ReSharper disable once CheckNamespace
namespace Morph.Commands;

/// <summary>
/// Interaction logic for CatalogCommandUpdateAssetDescriptionControl.xaml
/// </summary>
internal partial class CatalogCommandUpdateAssetDescriptionControl
{
    public CatalogCommandUpdateAssetDescriptionControl(CatalogCommandUpdateAssetDescription command)
        : base(command)
    {
        InitializeComponent();
        ctlShortDescription.HideListOption();
        ctlLongDescription.HideListOption();
            
        // Each Changed event from the long-description field resizes the action container, on top
        // of the resizes done in SetAvailabilityOfControls.
        ctlLongDescription.Changed += CtlLongDescriptionOnTypeChanged;
    }

    private void CtlLongDescriptionOnTypeChanged(object? sender, EventArgs e)
    {
        GetActionContainer().Resize();
    }

    public CatalogCommandUpdateAssetDescription CastedCommand => (CatalogCommandUpdateAssetDescription) this.GetCommand();

    public override void ShowProperties()
    {
        ItemPath = CastedCommand.Item.Clone();
        // The check boxes are set before SetAvailabilityOfControls runs below, so the enabled
        // state matches the loaded flags.
        UpdateShortDescription = CastedCommand.UpdateShortDescription;
        UpdateLongDescription = CastedCommand.UpdateLongDescription;
        ShortDescription = CastedCommand.ShortDescription.Clone();
        LongDescription = CastedCommand.LongDescription.Clone();
        SetAvailabilityOfControls();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!ItemPath.Equals(CastedCommand.Item))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.Item), CastedCommand.Item, ItemPath);

        if (UpdateShortDescription != CastedCommand.UpdateShortDescription)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.UpdateShortDescription), CastedCommand.UpdateShortDescription, UpdateShortDescription);

        if (UpdateLongDescription != CastedCommand.UpdateLongDescription)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.UpdateLongDescription), CastedCommand.UpdateLongDescription, UpdateLongDescription);

        // Text differences are only reported for a ticked part. Example: the command has
        // UpdateShortDescription true and the user unticks it; the flag change is recorded, but no
        // ShortDescription entry appears even if the text differs.
        if (UpdateShortDescription && !ShortDescription.Equals(CastedCommand.ShortDescription))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ShortDescription), CastedCommand.ShortDescription, ShortDescription);

        if (UpdateLongDescription && !LongDescription.Equals(CastedCommand.LongDescription))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.LongDescription), CastedCommand.LongDescription, LongDescription);
    }

    private void SetAvailabilityOfControls()
    {
        WpfUtil.EnableControls(UpdateShortDescription, this.ctlShortDescription);
        WpfUtil.EnableControls(UpdateLongDescription, this.ctlLongDescription);
            
        GetActionContainer().Resize();
    }

    public override void Apply()
    {
        // All five values are written whatever the flags, so the text of an unticked description
        // is still stored on the command.
        CastedCommand.Item = ItemPath;
        CastedCommand.UpdateShortDescription = UpdateShortDescription;
        CastedCommand.ShortDescription = ShortDescription;
        CastedCommand.UpdateLongDescription = UpdateLongDescription;
        CastedCommand.LongDescription = LongDescription;
    }

    public override void Dispose()
    {
        ctlItemPath.CancelPendingLoad();
    }

    #region Properties

    private CatalogAssetDefinition ItemPath
    {
        get => ctlItemPath.Asset;
            
        set => ctlItemPath.BindAsset(value, GetFirstInput());
    }

    private bool UpdateShortDescription
    {
        // IsChecked is a nullable bool; an indeterminate (null) box reads as false.
        get => this.chkUpdateShortDescription.IsChecked.GetValueOrDefault();
        set => this.chkUpdateShortDescription.IsChecked = value;
    }

    private TypifiedText ShortDescription
    {
        get => ctlShortDescription.TypifiedText;
        set => ctlShortDescription.SetValueWithColumns(value, GetFirstInput());
    }

    private bool UpdateLongDescription
    {
        get => chkUpdateLongDescription.IsChecked.GetValueOrDefault();
        set => chkUpdateLongDescription.IsChecked = value;
    }

    private TypifiedText LongDescription
    {
        get => ctlLongDescription.TypifiedText;
        set => ctlLongDescription.SetValueWithColumns(value, GetFirstInput());
    }

    #endregion

    /// <summary>
    /// Rechecks which description fields are enabled whenever a check box's state changes.
    /// </summary>
    private void ChkChanged(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }
}
