using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandMoveItem"/> type.
/// </summary>
partial class CatalogCommandMoveItemControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandMoveItemControl"/> class.
    /// </summary>
    /// <param name="command">The command whose properties to edit.</param>
    public CatalogCommandMoveItemControl
    (
    CatalogCommandMoveItem command
    ) : base(command)
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        rsFailureOption.SetEnumOptionsExcept<CatalogCommandOverwriteBehavior>(null);
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets the casted command of the dialog.
    /// </summary>
    /// <seealso cref="GetCommand"/>
    public CatalogCommandMoveItem CastedCommand =>
        (CatalogCommandMoveItem)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // Cloned paths keep the command unchanged until Apply writes them back.
        ItemPath = CastedCommand.ItemPath.Clone();
        OverwriteBehavior = CastedCommand.OverwriteBehavior;
        TargetDirectoryPath = CastedCommand.TargetDirectoryPath.Clone();

        SetControlsVisibility();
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
        // Only changed values are recorded, so an untouched dialog adds no undo entry.
        if (!ItemPath.Equals(CastedCommand.ItemPath))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.ItemPath),
                CastedCommand.ItemPath, ItemPath);
        }

        if (!TargetDirectoryPath.Equals(CastedCommand.TargetDirectoryPath))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.TargetDirectoryPath),
                CastedCommand.TargetDirectoryPath, TargetDirectoryPath);
        }

        if (OverwriteBehavior != CastedCommand.OverwriteBehavior)
        {
            // The old value is read from the command, which is only still current before Apply.
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.OverwriteBehavior),
                CastedCommand.OverwriteBehavior, OverwriteBehavior);
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Sets the visibility of the UI-elements of this dialog.
    /// </summary>
    private void
    SetControlsVisibility()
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
        CastedCommand.ItemPath = ItemPath;
        CastedCommand.TargetDirectoryPath = TargetDirectoryPath;
        CastedCommand.OverwriteBehavior = OverwriteBehavior;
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
        ctlItem.CancelPendingLoad();
        // Both asset editors may have loads pending, so each is cancelled.
        ctlTargetDirectory.CancelPendingLoad();
    }

    #endregion

    #region Private properties

    private CatalogAssetDefinition ItemPath
    {
        get => ctlItem.Asset;
        set => ctlItem.BindAsset(value, GetFirstInput());
    }

    private CatalogAssetDefinition TargetDirectoryPath
    {
        get => ctlTargetDirectory.Asset;
        set => ctlTargetDirectory.BindAsset(value, GetFirstInput());
    }

    /// <summary>
    /// The radio buttons follow the enum's numeric order: value 0 is the first button, 1 the
    /// second.
    /// </summary>
    private CatalogCommandOverwriteBehavior OverwriteBehavior
    {
        set { rsFailureOption.SelectedIndex = (int)value; }
        // The selected index is cast straight to the enum, so a missing selection (-1) gives a
        // value outside its named members.
        get
        { return (CatalogCommandOverwriteBehavior)rsFailureOption.SelectedIndex; }
    }

    #endregion
}
