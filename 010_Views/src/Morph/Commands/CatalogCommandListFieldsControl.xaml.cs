using System;
using Morph.CSContracts.Commands;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandListFields"/> type.
/// </summary>
partial class CatalogCommandListFieldsControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandListFieldsControl"/> class.
    /// </summary>
    /// <param name="command">
    /// The command whose properties to edit.
    /// </param>
    public CatalogCommandListFieldsControl
    (
    CatalogCommandListFields command
    ) : base(command)
    {
        InitializeComponent();
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the casted command of the dialog.
    /// </summary>
    /// <seealso cref="GetCommand"/>
    public CatalogCommandListFields CastedCommand =>
        (CatalogCommandListFields)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // A clone is bound so the command keeps its item until Apply.
        Item = CastedCommand.Item.Clone();

        // This only re-fits the dialog; no control availability changes yet.
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Registers all property changes of this dialog.
    /// </summary>
    /// <param name="propertyChanges">
    /// Collection of property changes to register the property changes of this
    /// dialog.
    /// </param>
    /// <remarks>
    /// If a property has multiple selected values on initializing this dialog
    /// box then no property change is registered for this property. It this
    /// isn't the intended behavior of an inherited dialog box then this method
    /// should be overridden in the inherited class and implement it's own
    /// registration of the property changes.
    /// </remarks>
    public override void GetPropertyChanges
    (
    NamedItemCollection propertyChanges
    )
    {
        // An unchanged item adds nothing to the undo record.
        if (!Item.Equals(CastedCommand.Item))
        {
            // The old value comes from the command, which still holds it only if Apply has not run
            // yet.
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.Item),
                CastedCommand.Item, Item);
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Determines, sets and calls the time-consumingly necessary control
    /// availabilities of the user-interface on changes of main property values.
    /// </summary>
    private void
    SetAvailabilityOfControls()
    {
        GetActionContainer()?.Resize();
    }

    /// <summary>
    /// Applies the values of the controls to the properties of the associated
    /// command.
    /// </summary>
    public override void
    Apply()
    {
        CastedCommand.Item = Item;
    }

    /// <summary>
    /// Releases all resources reserved by this instance.
    /// </summary>
    /// <remarks>
    /// Unfortunately this method has to be public because of interface
    /// <seealso cref="IDisposable"/>
    /// </remarks>
    public override void
    Dispose()
    {
        // Stops a pending catalog load of the item editor when the dialog closes.
        ctlItem.CancelPendingLoad();
    }

    #endregion

    #region Private properties

    /// <summary>
    /// The setter binds the asset against the command's first input; the getter returns the
    /// editor's current asset.
    /// </summary>
    private CatalogAssetDefinition Item
    {
        get => ctlItem.Asset;
        set => ctlItem.BindAsset(value, GetFirstInput());
    }

    #endregion
}
