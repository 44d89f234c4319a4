using System;
using Morph.CSContracts.Commands;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandMoveDirectory"/> type.
/// </summary>
partial class CatalogCommandMoveDirectoryControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandMoveDirectoryControl"/> class.
    /// </summary>
    /// <param name="command">The command whose properties to edit.</param>
    public CatalogCommandMoveDirectoryControl
    (
    CatalogCommandMoveDirectory command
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
    public CatalogCommandMoveDirectory CastedCommand =>
        (CatalogCommandMoveDirectory)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // Both paths are cloned so the command stays unchanged until Apply.
        DirectoryPath = CastedCommand.DirectoryPath.Clone();
        FailIfExists = CastedCommand.FailIfExists;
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
        // Each property is recorded only if it differs from the command's current value.
        if (!DirectoryPath.Equals(CastedCommand.DirectoryPath))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.DirectoryPath),
                CastedCommand.DirectoryPath, DirectoryPath);
        }

        if (!TargetDirectoryPath.Equals(CastedCommand.TargetDirectoryPath))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.TargetDirectoryPath),
                CastedCommand.TargetDirectoryPath, TargetDirectoryPath);
        }

        if (FailIfExists != CastedCommand.FailIfExists)
        {
            // Old value is taken from the command, so this must run before Apply.
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.FailIfExists),
                CastedCommand.FailIfExists, FailIfExists);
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
        // No control visibility is changed here; the dialog is only re-fitted.
        GetActionContainer()?.Resize();
    }

    /// <summary>
    /// Applies the values of the controls to the properties of the associated
    /// command.
    /// </summary>
    public override void
    Apply()
    {
        CastedCommand.DirectoryPath = DirectoryPath;
        CastedCommand.TargetDirectoryPath = TargetDirectoryPath;
        CastedCommand.FailIfExists = FailIfExists;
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
        // Both editors may still be loading, so both are cancelled.
        ctlDirectory.CancelPendingLoad();
        ctlTargetDirectory.CancelPendingLoad();
    }

    #endregion

    #region Private properties

    private CatalogAssetDefinition DirectoryPath
    {
        get => ctlDirectory.Asset;
        set => ctlDirectory.BindAsset(value, GetFirstInput());
    }

    private CatalogAssetDefinition TargetDirectoryPath
    {
        get => ctlTargetDirectory.Asset;
        set => ctlTargetDirectory.BindAsset(value, GetFirstInput());
    }

    private bool FailIfExists
    {
        // The first radio button means fail if the target exists; true maps to index 0, false to
        // index 1.
        set { rsFailureOption.SelectedIndex = value ? 0 : 1; }
        // Any index other than 0, including -1 for no selection, reads as false.
        get { return rsFailureOption.SelectedIndex == 0; }
    }

    #endregion
}
