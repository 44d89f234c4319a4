/*
 * Edits a Google Drive download command that is passed to the constructor, using the same three
 * inputs as the server download dialog: the remote file path, the local folder and the action to
 * take when the file exists. LoadFromCommand fills the inputs from the command and then calls
 * RefreshSourceState. That call enables the remote path text box only while HasConnection reports
 * a connection. CollectChanges lists each input that differs from the command, ApplyToCommand
 * writes the inputs back, and ValidateInput checks the two path inputs in order.
 */
namespace Views;

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;
using System.Windows.Controls;

internal sealed partial class GoogleDriveDownloadFileEditor : ActionEditorBase
{
    public GoogleDriveDownloadFileEditor(GoogleDriveCommandDownloadFile command)
        : base(command)
    {
        this.InitializeComponent();
        this.ServerPathInput.SelectParameterLabel();
        // Browsing is delegated to the base class's BrowseRemoteFile, with the current text as the
        // starting path.
        this.ServerPathInput.SetAdornment(AppServices.GetImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419665126), (string e) => this.BrowseRemoteFile(e, true, true));
        this.ExistsActionInput.LoadEnumItems<FileExistsAction>();
    }

    public GoogleDriveCommandDownloadFile GetDownloadCommand()
    {
        return (GoogleDriveCommandDownloadFile)this.GetCommand();
    }

    public override void LoadFromCommand()
    {
        // Clones are passed so that CollectChanges still compares against the command's own
        // values.
        this.SetRemotePath(this.GetDownloadCommand().RemoteFilePath.Clone());
        this.SetLocalFolder(this.GetDownloadCommand().LocalFolderPath.Clone());
        this.SetExistsAction(this.GetDownloadCommand().FileExistsAction);
        // Runs after the values are loaded so the text box state reflects the connection at load
        // time.
        this.RefreshSourceState();
    }

    public override void CollectChanges(PropertyChangeList changes)
    {
        // Only properties whose values differ produce a change entry, each holding the old and new
        // value.
        if (!this.GetRemotePath().Equals(this.GetDownloadCommand().RemoteFilePath))
        {
            changes.AddChange(this.GetDownloadCommand(), ResourceStrings.Lookup(1419665149), this.GetDownloadCommand().RemoteFilePath, this.GetRemotePath());
        }
        if (!this.GetLocalFolder().Equals(this.GetDownloadCommand().LocalFolderPath))
        {
            changes.AddChange(this.GetDownloadCommand(), ResourceStrings.Lookup(1419665171), this.GetDownloadCommand().LocalFolderPath, this.GetLocalFolder());
        }
        if (this.GetExistsAction() != this.GetDownloadCommand().FileExistsAction)
        {
            changes.AddChange(this.GetDownloadCommand(), ResourceStrings.Lookup(1419665189), this.GetDownloadCommand().FileExistsAction, this.GetExistsAction());
        }
    }

    public override void ApplyToCommand()
    {
        // Assigns the input values without validating them, so ValidateInput is expected to have
        // passed first.
        this.GetDownloadCommand().RemoteFilePath = this.GetRemotePath();
        this.GetDownloadCommand().LocalFolderPath = this.GetLocalFolder();
        this.GetDownloadCommand().FileExistsAction = this.GetExistsAction();
    }

    public override bool ValidateInput()
    {
        // Returns false at the first invalid input, and the local folder is skipped when the
        // remote path fails.
        if (!this.ServerPathInput.Validate(ResourceStrings.Lookup(1419665071), null))
        {
            return false;
        }
        if (!this.LocalFolderInput.Validate(ResourceStrings.Lookup(1419665214), null))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Also called from LoadFromCommand, so the enabled state is refreshed on each load.
    /// </summary>
    public override void RefreshSourceState()
    {
        this.ServerPathInput.SetTextBoxState(this.HasConnection());
    }

    private TypifiedText GetRemotePath()
    {
        return this.ServerPathInput.TypifiedText;
    }

    private void SetRemotePath(TypifiedText value)
    {
        this.ServerPathInput.TypifiedText = value;
    }

    private TypifiedPath GetLocalFolder()
    {
        return this.LocalFolderInput.TypifiedPath;
    }

    private void SetLocalFolder(TypifiedPath value)
    {
        this.LocalFolderInput.TypifiedPath = value;
    }

    private FileExistsAction GetExistsAction()
    {
        // The direct cast assumes the combo lists the enum values in numeric order starting at
        // zero.
        return (FileExistsAction)this.ExistsActionInput.SelectedIndex;
    }

    private void SetExistsAction(FileExistsAction value)
    {
        this.ExistsActionInput.SelectedIndex = (int)value;
    }
}
