/*
 * An editor for a server command that deletes a folder. ShowProperties copies the command's folder
 * path and option into a path input and a combo. GetPropertyChanges records each value that
 * differs from the command, and Apply writes both values back. The browse picker works only after
 * SetServerSession has received a live connection and created a server file browser.
 */
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

// ReSharper disable InconsistentNaming
namespace Views;

/// <summary>
/// User control for specifying the folder path of this command.
/// </summary>
internal sealed partial class DeleteFolderEditor
{
    private ServerFileBrowser? fileBrowser;

    #region Construction

    public DeleteFolderEditor()
    {
        InitializeComponent();

        this.fileBrowserPathInput_TargetFolder.HideListOption();
        // The picker opens the server browser dialog at the current path when a browser exists;
        // otherwise it returns an empty string.
        this.fileBrowserPathInput_TargetFolder.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548615025), path =>
        {
            if (null != this.fileBrowser)
            {
                return FileBrowserDialog.ShowDialog(this.fileBrowser, path, null, null, null, false, false, false, string.Empty, Window.GetWindow(this));
            }
            return string.Empty;
        });
        this.comboBox_FolderConflictOption.SetEnumOptionsExcept<FolderConflictOption>(null);
    }
    #endregion

    public MorphServerCommandDeleteFolder GetDeleteCommand()
        => (MorphServerCommandDeleteFolder)GetCommand();

    /// <summary>
    /// Makes this a Morph server bound command.
    /// </summary>
    public override bool RequiresConnection
        => true;

    public override void SetServerSession(IServerConnection value)
    {
        // A live session gets a fresh browser and turns the input's mode on; any other session
        // clears the browser and turns the mode off.
        if (value.IsAlive)
        {
            this.fileBrowser = new ServerFileBrowser(value, true, null);
            fileBrowserPathInput_TargetFolder.SetInputDateMode(true);
            return;
        }

        this.fileBrowser = null;
        fileBrowserPathInput_TargetFolder.SetInputDateMode(false);
    }

    #region Accessors
    private TypifiedText TargetFolder
    {
        get => this.fileBrowserPathInput_TargetFolder.TypifiedText;
        // The setter goes through SetValueWithColumns with the first input, and the getter reads
        // the input's current TypifiedText.
        set => this.fileBrowserPathInput_TargetFolder.SetValueWithColumns(value, GetFirstInput());
    }

    /// <summary>
    /// The selected index is cast to the enum, and the setter casts back, so the combo's items must
    /// keep the enum's value order.
    /// </summary>
    public FolderConflictOption FolderConflictOption
        => (FolderConflictOption)this.comboBox_FolderConflictOption.SelectedIndex;

    public void SetFolderConflictOption(FolderConflictOption value)
        => this.comboBox_FolderConflictOption.SelectedIndex = (int)value;

    public override void ShowProperties()
    {
        TargetFolder = GetDeleteCommand().ServerFolderPath.Clone();
        SetFolderConflictOption(GetDeleteCommand().FolderNotFoundOption);
    }

    /// <summary>
    /// Gets the property changes implemented by the user interface.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Only values that differ from the command are recorded, each with its old and new value,
        // so an unchanged editor adds nothing.
        if (!this.TargetFolder.Equals(GetDeleteCommand().ServerFolderPath))
        {
            changes.AddItem(GetDeleteCommand(), nameof(MorphServerCommandDeleteFolder.ServerFolderPath), GetDeleteCommand().ServerFolderPath, this.TargetFolder);
        }

        if (this.FolderConflictOption != GetDeleteCommand().FolderNotFoundOption)
        {
            // The combo's value maps to the command's FolderNotFoundOption property.
            changes.AddItem(GetDeleteCommand(), nameof(MorphServerCommandDeleteFolder.FolderNotFoundOption), GetDeleteCommand().FolderNotFoundOption, FolderConflictOption);
        }
    }

    #endregion

    public override void Apply()
    {
        // Apply writes both values whether or not they changed.
        GetDeleteCommand().ServerFolderPath = this.TargetFolder;
        GetDeleteCommand().FolderNotFoundOption = this.FolderConflictOption;
    }
}
