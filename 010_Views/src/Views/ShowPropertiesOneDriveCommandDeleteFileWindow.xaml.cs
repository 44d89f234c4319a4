/*
 * Property page for a OneDrive delete-file command. ShowProperties copies the command's remote
 * path and FileNotFoundOption into the editors. GetPropertyChanges records each edited value
 * together with its old and new value, and Apply writes both values back to the command.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
namespace Views;

internal sealed partial class OneDriveDeleteFilePage : OneDriveControlBase
{
    public OneDriveDeleteFilePage(OneDriveCommandDeleteFile command) : base(command)
    {
        InitializeComponent();

        PathEditor.HideListOption();
        PathEditor.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548615025), path => BrowseForPath(path, true, true));
        FileNotFoundOptionGroup.SetEnumOptionsExcept<FileNotFoundOption>(null);
    }

    public OneDriveCommandDeleteFile GetFile()
    {
        return (OneDriveCommandDeleteFile)GetCommand();
    }

    public override void ShowProperties()
    {
        // A clone of the path is handed to the editor rather than the command's own instance.
        // OnFileBrowserSet then runs to set the editor's input mode.
        SetPath(GetFile().RemoteFilePath.Clone());
        SetFileNotFoundOption(GetFile().FileNotFoundOption);
        OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Each property is recorded only when the edited value differs from the command's current
        // one.
        if (!GetPath().Equals(GetFile().RemoteFilePath))
        {
            changes.AddItem(GetFile(), ResourceStrings.ResolveString(548542706), GetFile().RemoteFilePath, GetPath());
        }
        if (GetFileNotFoundOption() != GetFile().FileNotFoundOption)
        {
            changes.AddItem(GetFile(), ResourceStrings.ResolveString(548542621), GetFile().FileNotFoundOption, GetFileNotFoundOption());
        }
    }

    public override void Apply()
    {
        GetFile().RemoteFilePath = GetPath();
        GetFile().FileNotFoundOption = GetFileNotFoundOption();
    }

    public override void OnFileBrowserSet()
    {
        PathEditor.SetInputDateMode(HasFileBrowser());
    }

    private TypifiedText GetPath()
    {
        return PathEditor.TypifiedText;
    }

    private void SetPath(TypifiedText path)
    {
        PathEditor.SetValueWithColumns(path, GetFirstInput());
    }

    private FileNotFoundOption GetFileNotFoundOption()
    {
        // This cast assumes the group's options follow the enum's numeric order. With nothing
        // selected, SelectedIndex is -1 and casts to -1.
        return (FileNotFoundOption)FileNotFoundOptionGroup.SelectedIndex;
    }

    private void SetFileNotFoundOption(FileNotFoundOption option)
    {
        FileNotFoundOptionGroup.SelectedIndex = (int)option;
    }
}
