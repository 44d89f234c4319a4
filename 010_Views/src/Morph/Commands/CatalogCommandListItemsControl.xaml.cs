using System;
using System.Windows;
using Morph.CSContracts.Commands;
using System.Windows.Controls.Primitives;
using Common = Morph.Wpf.Common;
using Morph.CSContracts.Actions;

namespace Morph.Commands;

/// <summary>
/// Class for user interface to edit properties of an instance of the
/// <see cref="CatalogCommandListItems"/> type.
/// </summary>
partial class CatalogCommandListItemsControl : CatalogCommandControl2
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CatalogCommandListItemsControl"/> class.
    /// </summary>
    /// <param name="command">The command whose properties to edit.</param>
    public CatalogCommandListItemsControl
    (
    CatalogCommandListItems command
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
    public CatalogCommandListItems CastedCommand =>
        (CatalogCommandListItems)GetCommand();

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the properties of the associated command to edit.
    /// </summary>
    public override void ShowProperties()
    {
        // The command's directory is cloned so editing does not change it before Apply.
        Directory = CastedCommand.Directory.Clone();
        InDirectory = CastedCommand.InDirectory;

        // Must follow setting InDirectory so the folder editor starts in the right visibility.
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
        // Compared even when the folder editor is hidden, so an earlier edit is still recorded.
        if (!Directory.Equals(CastedCommand.Directory))
        {
            propertyChanges.AddItem(
                CastedCommand, nameof(CastedCommand.Directory),
                CastedCommand.Directory, Directory);
        }

        // Reads the old value from the command, so call this before Apply.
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
        // The folder editor is visible only while InDirectory is checked.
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
        // The directory is applied even when InDirectory is false; it is not cleared.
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
        // Cancels a catalog load still pending in the folder editor.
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
        // Null or indeterminate counts as false.
        get { return chkInDirectory.IsChecked == true; }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Keeps the folder editor's visibility in step with the check box.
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
