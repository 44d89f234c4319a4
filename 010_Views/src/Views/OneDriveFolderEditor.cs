/*
 * Edits a OneDrive list-folders command's remote folder path and column set. ShowProperties loads
 * the command's values into the path and column editors. GetPropertyChanges compares the editor
 * values with the command and records each differing property with its old and new value. Apply
 * writes the editor values onto the command.
 */
using System.Linq;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Views;

sealed partial class OneDriveFolderEditor {
    public OneDriveFolderEditor(OneDriveCommandListFolders command) : base(command) {
        InitializeComponent();
        PathEditor.HideListOption();
        // The picker browses through BrowseForPath with the given id and both flags false.
        PathEditor.ShowInputPicker(
            Global.GetImageSource("ImageResources.Commands.OneDrive.ConfigureListOneDriveFoldersMessage.png"),
            "1. Select one or more subfolders:", 
            (pid) => BrowseForPath(pid, false, false));
    }

    public new OneDriveCommandListFolders GetCommand() {
        return (OneDriveCommandListFolders) base.GetCommand();
    }
    
    public override void GetPropertyChanges(NamedItemCollection propertyChanges) {
        // The editor's value is the receiver of Equals, so the command's path may be null here but
        // the editor's may not.
        if (!GetRemoteFolderPathText().Equals(GetCommand().RemoteFolderPath)) {
            propertyChanges.AddItem(GetCommand(), nameof(OneDriveCommandListFolders.RemoteFolderPath),
                GetCommand().RemoteFolderPath, GetRemoteFolderPathText());
        }
        
        // SequenceEqual compares element by element in order, so the same columns in a different
        // order count as a change.
        if (!GetCommand().Columns.SequenceEqual(GetListFolderColumns())) {
            propertyChanges.AddItem(GetCommand(), nameof(OneDriveCommandListFolders.Columns),
                GetCommand().Columns, GetListFolderColumns());
        }
    }

    public override void Apply()
    {
        GetCommand().RemoteFolderPath = GetRemoteFolderPathText();
        GetCommand().Columns = GetListFolderColumns();
    }

    public override void OnFileBrowserSet() {
        // The path editor's input mode follows whether a file browser is present.
        PathEditor.SetInputDateMode(HasFileBrowser());
    }

    private TypifiedText GetRemoteFolderPathText() {
        return PathEditor.TypifiedText;
    }

    private void SetRemoteFolderPathText(TypifiedText remoteFolderPath) {
        // The path is displayed together with the columns of the first input.
        PathEditor.SetValueWithColumns(remoteFolderPath, GetFirstInput());
    }

    /// <summary>
    /// Shows the command's path (a clone, so edits stay off the command until Apply) and columns.
    /// </summary>
    public override void ShowProperties() {
        SetRemoteFolderPathText(GetCommand().RemoteFolderPath.Clone());
        ColumnsEditor.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(GetCommand().Columns, null);
    }

    private FolderColumnCollection GetListFolderColumns() {
        return ColumnsEditor.LoadEnumCollection<FolderColumn, FolderColumnCollection>();
    }
}
