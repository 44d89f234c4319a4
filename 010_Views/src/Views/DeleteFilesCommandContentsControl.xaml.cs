/*
 * Edits a blob delete-files command: which input column holds the file list, and what to do when a
 * file is not found. ShowProperties copies the command's values into the controls.
 * GetPropertyChanges records each value that differs as an old/new pair, and Apply writes the
 * control values back to the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for DeleteFilesCommandContentsControl.xaml
/// </summary>
internal sealed partial class DeleteFilesEditor : BlobCommandEditorBase
{
    #region Constructors

    public DeleteFilesEditor(AzureBlobStorageCommandDeleteFiles azureBlobStorageCommandDeleteFiles) : base(azureBlobStorageCommandDeleteFiles)
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        NotFoundOptionBox.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Narrows the base command to the delete-files type the constructor was given.
    /// </summary>
    public new AzureBlobStorageCommandDeleteFiles GetCommand()
    {
        return (AzureBlobStorageCommandDeleteFiles)base.GetCommand();
    }

    #endregion

    #region Overridden Methods

    public override void ShowProperties()
    {
        // The notice is shown only while the action's first input is not calculated.
        WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, FirstInputNotice);

        // Column choices come from the known column names of the first input, with the command's
        // current column name also passed in.
        ColumnNameBox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);

        SetFileNotFoundOptionCombobox(GetCommand().FileNotFoundOption);
        
        OnFileBrowserChanged();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Only values that differ are recorded; each entry names the command, the property, the
        // old value and then the new value.
        if (GetFileListColumnName() != GetCommand().FileListColumnName)
        {
            changes.AddItem(GetCommand(), "FileListColumnName", GetCommand().FileListColumnName, GetFileListColumnName());
        }

        if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
        {
            changes.AddItem(GetCommand(), "FileNotFoundOption", GetCommand().FileNotFoundOption, GetFileNotFoundOption());
        }
    }

    public override void Apply()
    {
        GetCommand().FileListColumnName = GetFileListColumnName();
        GetCommand().FileNotFoundOption = GetFileNotFoundOption();
    }

    #endregion

    #region Private Methods

    private string GetFileListColumnName()
    {
        return ColumnNameBox.SelectedValue;
    }

    private FileNotFoundOption GetFileNotFoundOption()
    {
        // The combo's selected index is read directly as the enum value, which depends on the
        // options being in enum order.
        return (FileNotFoundOption)NotFoundOptionBox.SelectedIndex;
    }
    
    private void SetFileNotFoundOptionCombobox(FileNotFoundOption fileNotFoundOption)
    {
        NotFoundOptionBox.SelectedIndex = (int)fileNotFoundOption;
    }

    #endregion
}
