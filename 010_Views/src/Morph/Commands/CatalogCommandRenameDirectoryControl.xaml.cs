/*
 * Edits a directory-rename command through a form. ShowProperties loads the command's directory,
 * desired name and fail-if-exists flag into the child controls, GetPropertyChanges reports each
 * field whose form value differs from the command, and Apply writes the form values back. The
 * private properties read and write the controls directly, so the form holds the only working
 * state and ShowProperties has to run before the other two. Dispose cancels any load still pending
 * in the directory picker.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

// ReSharper disable once CheckNamespace
namespace Morph.Commands;

/// <summary>
/// Interaction logic for CatalogCommandRenameDirectoryControl.xaml
/// </summary>
internal partial class CatalogCommandRenameDirectoryControl
{
    public CatalogCommandRenameDirectoryControl(CatalogCommandRenameDirectory command)
        : base(command)
    {
        // InitializeComponent creates the named child controls, so it has to run before
        // ctlNewDirName is touched.
        InitializeComponent();
        ctlNewDirName.HideListOption();
    }

    /// <summary>
    /// The cast throws InvalidCastException if GetCommand returns another command type; the
    /// constructor only accepts this type.
    /// </summary>
    public CatalogCommandRenameDirectory CastedCommand => (CatalogCommandRenameDirectory) this.GetCommand();

    public override void ShowProperties()
    {
        DirectoryPath = CastedCommand.DirectoryPath.Clone();
        FailIfExists = CastedCommand.FailIfExists;
        DesiredName = CastedCommand.DesiredName.Clone();
            
        SetControlsVisibility();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Each entry holds the command, the property name, the command's old value and the form's
        // new value; unchanged fields add nothing.
        if (!DirectoryPath.Equals(CastedCommand.DirectoryPath))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.DirectoryPath), CastedCommand.DirectoryPath, DirectoryPath);

        if (!DesiredName.Equals(CastedCommand.DesiredName))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.DesiredName), CastedCommand.DesiredName, DesiredName);

        if (FailIfExists != CastedCommand.FailIfExists)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FailIfExists), CastedCommand.FailIfExists, FailIfExists);
    }

    private void SetControlsVisibility()
    {
        GetActionContainer().Resize();
    }

    public override void Apply()
    {
        CastedCommand.DirectoryPath = DirectoryPath;
        CastedCommand.DesiredName = DesiredName.Clone();
        CastedCommand.FailIfExists = FailIfExists;
    }

    public override void Dispose()
    {
        ctlDirectory.CancelPendingLoad();
    }

    #region Properties

    private CatalogAssetDefinition DirectoryPath
    {
        get => ctlDirectory.Asset;
            
        set => ctlDirectory.BindAsset(value, GetFirstInput());
    }

    private TypifiedText DesiredName
    {
        get => ctlNewDirName.TypifiedText;
            
        set => ctlNewDirName.SetValueWithColumns(value, GetFirstInput());
    }

    private bool FailIfExists
    {
        // Selection 0 means fail; any other index reads as false, and the setter picks index 1 for
        // false.
        get => rsFailureOption.SelectedIndex == 0;
        set => rsFailureOption.SelectedIndex = !value ? 1 : 0;
    }

    #endregion

}
