/*
 * Edits a Dropbox delete-file command. ShowProperties loads the command's remote path and
 * file-not-found option into the path editor and option box. GetPropertyChanges reports each value
 * that differs from the command, and Apply writes both values back. The option box's selected
 * index maps directly to a FileNotFoundOption value, so the box's items must be in the enum's
 * order.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

internal sealed partial class DropboxDeleteFileEditor

    : DropboxCommandControlBase
{
    public DropboxDeleteFileEditor(DropboxCommandDeleteFile command) : base(command)
    {
        InitializeComponent();

        PathEditor.HideListOption();
        PathEditor.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548615025), path => ShowFileDialog(path, true, true));

        NotFoundOptionBox.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    /// <summary>
    /// Hides the base accessor and casts its result, which relies on the base returning the command
    /// passed to the constructor.
    /// </summary>
    public new DropboxCommandDeleteFile GetCommand() => (DropboxCommandDeleteFile)base.GetCommand();

    public override void ShowProperties()
    {
        SetRemoteFilePath(GetCommand().RemoteFilePath.Clone());
        SetFileNotFoundOption(GetCommand().FileNotFoundOption);
        // Runs after the path is loaded so the editor's input-date mode matches whether a file
        // browser is present.
        OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changeHandler)
    {
        // If the source path element has changed, then write this out to the change handler
        if (!GetRemoteFilePath().Equals(GetCommand().RemoteFilePath))
        {
            // Records the command's current path as the old value and the editor's path as the new
            // value.
            changeHandler.AddItem(GetCommand(), ResourceStrings.ResolveString(548542706), GetCommand().RemoteFilePath, GetRemoteFilePath());
        }

        // If the file-not-found option has changed, then write it out to the change handler
        if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
        {
            changeHandler.AddItem(GetCommand(), ResourceStrings.ResolveString(548542621), GetCommand().FileNotFoundOption, GetFileNotFoundOption());
        }
    }

    public override void Apply()
    {
        // Apply source path
        GetCommand().RemoteFilePath = GetRemoteFilePath();

        // Apply the file-not-found option
        GetCommand().FileNotFoundOption = GetFileNotFoundOption();
    }

    public override void OnFileBrowserSet() => PathEditor.SetInputDateMode(HasFileBrowser());

    private TypifiedText GetRemoteFilePath() => PathEditor.TypifiedText;

    private void SetRemoteFilePath(TypifiedText destination) => PathEditor.SetValueWithColumns(destination, GetFirstInput());

    /// <summary>
    /// The index is cast straight to the enum, so the first item (index 0) means the enum value 0.
    /// </summary>
    private FileNotFoundOption GetFileNotFoundOption() => (FileNotFoundOption)NotFoundOptionBox.SelectedIndex;

    private void SetFileNotFoundOption(FileNotFoundOption fileNotFoundOption) => NotFoundOptionBox.SelectedIndex = (int)fileNotFoundOption;
}
