using System;
using System.Windows;
using Morph.CSContracts.Commands;
using System.Windows.Controls.Primitives;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandListDirectories"/> type.
/// </summary>
partial class CatalogCommandListDirectoriesControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandListDirectoriesControl"/> class.
    /// </summary>
    /// <param name="command">The command whose properties to edit.</param>
    public CatalogCommandListDirectoriesControl
    (
    CatalogCommandListDirectories command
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
    public CatalogCommandListDirectories CastedCommand =>
        (CatalogCommandListDirectories)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // Cloned so the command's own directory stays untouched until Apply.
        Directory = CastedCommand.Directory.Clone();
        InDirectory = CastedCommand.InDirectory;

        // Runs after InDirectory is set, so the folder editor's visibility matches the loaded
        // flag.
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
        // Directory is compared even while the folder editor is hidden, so an edit made before
        // unchecking is still recorded.
        if (!Directory.Equals(CastedCommand.Directory))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.Directory),
                CastedCommand.Directory, Directory);
        }

        // Old and new values are read from the command before Apply, so this has to run first.
        if (InDirectory != CastedCommand.InDirectory)
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.InDirectory),
                CastedCommand.InDirectory, InDirectory);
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
        // The folder editor is shown only while listing inside a folder is checked.
        Common.Utils.WpfUtil.SetVisibility(InDirectory, ctlDirectory);

        GetActionContainer()?.Resize();
    }

    /// <summary>
    /// Applies the values of the controls to the properties of the associated
    /// command.
    /// </summary>
    public override void
    Apply()
    {
        CastedCommand.Directory = Directory;
        // Directory is applied whatever InDirectory says; the hidden value is kept, not cleared.
        CastedCommand.InDirectory = InDirectory;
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
        // Cancels a catalog load that may still be running when the dialog closes.
        ctlDirectory.CancelPendingLoad();
    }

    #endregion

    #region Private properties

    private CatalogAssetDefinition Directory
    {
        get => ctlDirectory.Asset;
        set => ctlDirectory.BindAsset(value, GetFirstInput());
    }

    private bool InDirectory
    {
        set { chkInDirectory.IsChecked = value; }
        // A null or indeterminate check state counts as unchecked.
        get { return chkInDirectory.IsChecked == true; }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Re-evaluates visibility whenever the check box changes so the folder editor follows it.
    /// </summary>
    private void
    ChkChanged
    (
    object sender,
    RoutedEventArgs e
    )
    {
        SetControlsVisibility();
    }

    #endregion
}
