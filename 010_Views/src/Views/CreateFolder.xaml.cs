/*
 * Dialog that edits a create-folder command by copying its parent path, folder name and
 * folder-exists option into controls, reporting differences and writing them back. The constructor
 * sets up the controls: the parent box gets a picker that browses for a path, and the selector is
 * filled with the enum options. ShowProperties must run first, because GetPropertyChanges and
 * Apply read the controls rather than the command. GetPropertyChanges only compares and records
 * each changed value; the command changes only in Apply.
 */
namespace Views;

using Morph.CSContracts;
using Global = Morph.Global;

/// <summary>
/// Interaction logic for CreateFolder.xaml
/// </summary>
internal sealed partial class OneDriveCreateFolderDialog
{
    public OneDriveCreateFolderDialog(Morph.CSContracts.Commands.OneDriveCommandCreateFolder c) : base(c)
    {
        InitializeComponent();

        ParentFolderBox.HideListOption();
        ParentFolderBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), _("Folder path"), path => BrowseForPath(path, false, false));

        FolderNameBox.HideListOption();

        // No option is excluded, so the selector's index lines up with the enum values that
        // FolderExistsOption casts to and from.
        FolderExistsSelector.SetEnumOptionsExcept<FailDoNothingOption>(null);
    }

    public new Morph.CSContracts.Commands.OneDriveCommandCreateFolder GetCommand() => (Morph.CSContracts.Commands.OneDriveCommandCreateFolder)base.GetCommand();

    public override void ShowProperties()
    {
        // Clones are loaded so that edits made through the boxes do not reach the command's own
        // objects before Apply.
        ParentFolderPath = GetCommand().ParentFolderPath.Clone();
        FolderName = GetCommand().FolderName.Clone();
        FolderExistsOption = GetCommand().FolderExistsOption;
        // Runs after the values are loaded so the parent box's input mode matches whether a file
        // browser is present.
        OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // Each change is recorded with the old command value first and the edited value second.
        if (!ParentFolderPath.Equals(GetCommand().ParentFolderPath))
        {
            changes.AddItem(GetCommand(), nameof(Morph.CSContracts.Commands.OneDriveCommandCreateFolder.ParentFolderPath), GetCommand().ParentFolderPath, ParentFolderPath);
        }

        if (!FolderName.Equals(GetCommand().FolderName))
        {
            changes.AddItem(GetCommand(), _("Folder name"), GetCommand().FolderName, FolderName);
        }

        if (FolderExistsOption != GetCommand().FolderExistsOption)
        {
            changes.AddItem(GetCommand(), nameof(Morph.CSContracts.Commands.OneDriveCommandCreateFolder.FolderExistsOption), GetCommand().FolderExistsOption, FolderExistsOption);
        }
    }

    public override void Apply()
    {
        GetCommand().ParentFolderPath = ParentFolderPath;
        GetCommand().FolderName = FolderName;
        GetCommand().FolderExistsOption = FolderExistsOption;
    }

    public override void OnFileBrowserSet()
    {
        ParentFolderBox.SetInputDateMode(HasFileBrowser());
    }

    private TypifiedText ParentFolderPath
    {
        get => ParentFolderBox.TypifiedText;
        set => ParentFolderBox.SetValueWithColumns(value, GetFirstInput());
    }

    private TypifiedText FolderName
    {
        get => FolderNameBox.TypifiedText;
        set => FolderNameBox.SetValueWithColumns(value, GetFirstInput());
    }

    private FailDoNothingOption FolderExistsOption
    {
        // The selected index is cast straight to the enum, so the selector's item order must
        // follow the enum's numeric values.
        get => (FailDoNothingOption)FolderExistsSelector.SelectedIndex;
        set => FolderExistsSelector.SelectedIndex = (int)value;
    }
}
