using System;
using Morph.CSContracts.Commands;
using System.Windows.Controls.Primitives;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandGetStateValue"/> type.
/// </summary>
partial class CatalogCommandGetStateValueControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandGetStateValueControl"/> class.
    /// </summary>
    /// <param name="command">
    /// The command whose properties to edit.
    /// </param>
    public CatalogCommandGetStateValueControl
    (
    CatalogCommandGetStateValue command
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
    public CatalogCommandGetStateValue CastedCommand =>
        (CatalogCommandGetStateValue)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // The command's path is cloned before binding, so edits in the editor never touch the
        // command until Apply assigns them back.
        ItemPath = CastedCommand.ItemPath.Clone();
        AppendColumn = CastedCommand.AppendColumn;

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
        // Only values that differ from the command are recorded, so an unchanged dialog adds no
        // undo entry.
        if (!ItemPath.Equals(CastedCommand.ItemPath))
        {
            // The old value is read from the command before Apply runs, so this must be called
            // before Apply or old and new would match.
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.ItemPath),
                CastedCommand.ItemPath, ItemPath);
        }

        if (!AppendColumn.Equals(CastedCommand.AppendColumn))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.AppendColumn),
                CastedCommand.AppendColumn, AppendColumn);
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
        // Nothing here toggles visibility; the call only re-fits the dialog to its content.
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
        CastedCommand.AppendColumn = AppendColumn;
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
        // Stops any catalog load the editor still has running once the dialog is closed.
        ctlItem.CancelPendingLoad();
    }

    #endregion

    #region Private properties

    /// <summary>
    /// Reads whatever asset the editor holds now; the setter binds against the first input of the
    /// command.
    /// </summary>
    private CatalogAssetDefinition ItemPath
    {
        get => ctlItem.Asset;
        set => ctlItem.BindAsset(value, GetFirstInput());
    }

    private bool AppendColumn
    {
        set { chkAppendColumn.IsChecked = value; }
        // An indeterminate or null check state reads as false.
        get { return chkAppendColumn.IsChecked == true; }
    }

    #endregion
}
