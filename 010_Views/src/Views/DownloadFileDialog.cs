/*
 * Edits a server download command through a form with three inputs: the server file path, the
 * local folder and the action to take when the file already exists. LoadFromCommand copies the
 * command's values into the inputs. CollectChanges records each input that differs from the
 * command. ApplyToCommand writes all three inputs back. ApplyContext decides whether server
 * browsing is available, and the browse adornment depends on the browser it creates. Validation
 * runs separately from applying, so callers decide whether to apply after it fails.
 */
namespace Views;

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;
using System.Windows.Controls;

internal sealed partial class DownloadFileDialog : CommandControl3
{
    /// <summary>
    /// Set by ApplyContext: it holds a browser while connected and is null otherwise, and the
    /// browse callback checks it on every use.
    /// </summary>
    private FileBrowser3 fileBrowser;

    public DownloadFileDialog()
    {
        this.InitializeComponent();
        this.ServerPathInput.SelectParameterLabel();
        // The callback receives the current text as the starting point, returns the picked path,
        // and returns an empty string when there is no browser.
        this.ServerPathInput.SetAdornment(AppServices.GetImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419665126), delegate(string e)
        {
            return (fileBrowser != null) ? FileBrowserDialog.ShowFileBrowser(fileBrowser, e, null, null, null, false, true, false, string.Empty, null) : string.Empty;
        });
        this.ExistsActionInput.LoadEnumItems<FileExistsAction>();
    }

    public MorphServerCommandDownloadFile GetDownloadCommand()
    {
        return (MorphServerCommandDownloadFile)GetCommand();
    }

    public override void LoadFromCommand(bool refresh)
    {
        // The inputs get clones of the path values, which leaves the command's originals for
        // CollectChanges to compare against.
        this.SetServerPath(this.GetDownloadCommand().ServerFilePath.Clone());
        this.SetLocalFolder(this.GetDownloadCommand().LocalFolderPath.Clone());
        this.SetExistsAction(this.GetDownloadCommand().FileExistsAction);
    }

    public override void CollectChanges(PropertyChangeList changes)
    {
        // Adds one entry per differing property, with the command's old value and the input's new
        // value; properties that match add nothing.
        if (!this.GetServerPath().Equals(this.GetDownloadCommand().ServerFilePath))
        {
            changes.AddChange(this.GetDownloadCommand(), ResourceStrings.Lookup(1419654730), this.GetDownloadCommand().ServerFilePath, this.GetServerPath());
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
        // Writes all three values without checking ValidateInput, so callers are expected to
        // validate first.
        this.GetDownloadCommand().ServerFilePath = this.GetServerPath();
        this.GetDownloadCommand().LocalFolderPath = this.GetLocalFolder();
        this.GetDownloadCommand().FileExistsAction = this.GetExistsAction();
    }

    public override bool ValidateInput()
    {
        // Stops at the first failing input, so the local folder is not checked when the server
        // path fails; the exists action is never validated.
        if (!this.ServerPathInput.Validate(ResourceStrings.Lookup(1419654749), null))
        {
            return false;
        }
        if (!this.LocalFolderInput.Validate(ResourceStrings.Lookup(1419665214), null))
        {
            return false;
        }
        return true;
    }

    public override bool CanEdit()
    {
        return true;
    }

    public override void ApplyContext(ConnectionHelper connection)
    {
        // Enables typing in the server path only while connected, and rebuilds the browser from
        // the current server, space and credentials on each call.
        if (connection.IsConnected())
        {
            this.fileBrowser = new FileBrowser3(connection.GetServer(), connection.GetSpace(), connection.GetCredentials(), true, null);
            this.ServerPathInput.SetTextBoxState(true);
        }
        else
        {
            this.fileBrowser = null;
            this.ServerPathInput.SetTextBoxState(false);
        }
    }

    private TypifiedText GetServerPath()
    {
        return this.ServerPathInput.TypifiedText;
    }

    private void SetServerPath(TypifiedText value)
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
        // The selected index is cast straight to the enum, so this holds only while the combo's
        // item order matches the enum's numeric values starting at zero.
        return (FileExistsAction)this.ExistsActionInput.SelectedIndex;
    }

    private void SetExistsAction(FileExistsAction value)
    {
        this.ExistsActionInput.SelectedIndex = (int)value;
    }
}
