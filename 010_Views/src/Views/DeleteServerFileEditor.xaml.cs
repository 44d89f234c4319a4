/*
 * Edits a server delete-file command's path and file-not-found option through two controls.
 * ShowProperties loads the command's values into the controls, GetPropertyChanges compares the
 * controls against the command and records each difference, and Apply writes the control values
 * back. SetServerSession enables the server file picker only for a live connection.
 */
namespace Views;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;

internal sealed partial class DeleteServerFileEditor : PropertyEditorBase
{
    ServerFileBrowser fileBrowser;

    public DeleteServerFileEditor()
    {
        InitializeComponent();
        filePathEditor.HideListOption();
        // The delegate reads fileBrowser when the picker is used, so it follows the latest
        // SetServerSession call; with no browser it returns an empty string instead of opening a
        // dialog.
        filePathEditor.ShowInputPicker(Global.GetImageSource(StringTable.GetString(548614978)), StringTable.GetString(548615025), delegate (string path)
        {
            return fileBrowser == null ? string.Empty : Morph.FileBrowser.FileBrowserDialog.ShowDialog(fileBrowser, path, null, null, null, false, true, false, string.Empty, System.Windows.Window.GetWindow(this));

        });
        notFoundOptionSelector.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    public MorphServerCommandDeleteFile TargetCommand()
    {
        return (MorphServerCommandDeleteFile)GetCommand();
    }

    public override void ShowProperties()
    {
        // A clone is shown rather than the command's own path object.
        SetServerFilePath(TargetCommand().ServerFilePath.Clone());
        SetFileNotFoundOption(TargetCommand().FileNotFoundOption);
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Each property is recorded with its old and new value only when it differs.
        if (!GetServerFilePath().Equals(TargetCommand().ServerFilePath))
        {
            changes.AddItem(TargetCommand(), StringTable.GetString(548602880), TargetCommand().ServerFilePath, GetServerFilePath());
        }

        if (GetFileNotFoundOption() != TargetCommand().FileNotFoundOption)
        {
            changes.AddItem(TargetCommand(), StringTable.GetString(548542621), TargetCommand().FileNotFoundOption, GetFileNotFoundOption());
        }

    }

    public override void Apply()
    {
        TargetCommand().ServerFilePath = GetServerFilePath();
        TargetCommand().FileNotFoundOption = GetFileNotFoundOption();
    }

    public override bool RequiresConnection => true;

    public override void SetServerSession(IServerConnection? connection)
    {
        // A non-null connection that is not alive is treated like no connection.
        if (connection != null && connection.IsAlive)
        {
            fileBrowser = new ServerFileBrowser(connection, true, null);
            filePathEditor.SetInputDateMode(true);
        }
        else
        {
            fileBrowser = null;
            filePathEditor.SetInputDateMode(false);
        }
    }

    private TypifiedText GetServerFilePath()
    {
        return filePathEditor.TypifiedText;
    }

    private void SetServerFilePath(TypifiedText path)
    {
        filePathEditor.SetValueWithColumns(path, GetFirstInput());
    }

    private FileNotFoundOption GetFileNotFoundOption()
    {
        // Selector positions map straight to enum integer values, so the selector's item order
        // must match the enum's order.
        return (FileNotFoundOption)notFoundOptionSelector.SelectedIndex;
    }

    private void SetFileNotFoundOption(FileNotFoundOption option)
    {
        notFoundOptionSelector.SelectedIndex = (int)option;
    }
}
