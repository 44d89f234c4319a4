/*
 * Edits a command that sets a metric value on a catalog item. ShowProperties loads the item path
 * and the new value into the picker and text field, GetPropertyChanges lists whichever of the two
 * the form has changed as old/new pairs, and Apply stores both back on the command. Dispose
 * cancels any pending load in the item picker.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

// ReSharper disable once CheckNamespace
namespace Morph.Commands;

/// <summary>
/// Interaction logic for CatalogCommandSetMetricValueControl.xaml
/// </summary>
internal partial class CatalogCommandSetMetricValueControl
{
    public CatalogCommandSetMetricValueControl(CatalogCommandSetMetricValue command)
        : base(command)
    {
        InitializeComponent();
        // This runs after InitializeComponent, which creates ctlNewValue, and hides the list
        // option on the value field.
        ctlNewValue.HideListOption();
    }

    public CatalogCommandSetMetricValue CastedCommand => (CatalogCommandSetMetricValue) this.GetCommand();

    public override void ShowProperties()
    {
        ItemPath = CastedCommand.ItemPath.Clone();
        NewValue = CastedCommand.NewValue.Clone();
            
        SetControlsVisibility();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!ItemPath.Equals(CastedCommand.ItemPath))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ItemPath), CastedCommand.ItemPath, ItemPath);

        if (!NewValue.Equals(CastedCommand.NewValue))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.NewValue), CastedCommand.NewValue, NewValue);
    }

    private void SetControlsVisibility()
    {
        GetActionContainer().Resize();
    }

    public override void Apply()
    {
        // Apply does not check for changes; it writes both fields even when GetPropertyChanges
        // would report none.
        CastedCommand.ItemPath = ItemPath;
        CastedCommand.NewValue = NewValue.Clone();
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

    private TypifiedText NewValue
    {
        get => ctlNewValue.TypifiedText;
            
        set => ctlNewValue.SetValueWithColumns(value, GetFirstInput());
    }

    #endregion

}
