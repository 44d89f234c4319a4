/*
 * An editor for a SharePoint download-file command with three properties: the remote file path,
 * the local folder and the option for a file that already exists. ShowProperties loads the
 * command's values into the controls and then calls OnContentReady. GetPropertyChanges compares
 * each control with the command and records every difference, giving the old value and the new
 * one. Apply writes all three values onto the command, whether or not they changed.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

/// <summary>
/// Interaction logic for DownloadFileEditor.xaml
/// </summary>
internal sealed partial class DownloadFileEditor : PropertyEditorBase2
{
    #region Ctor

    public DownloadFileEditor(SharePointCommandDownloadFile command) : base(command)
    {
        InitializeComponent();
        remoteFilePathBox.HideListOption();
        remoteFilePathBox.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
            ResourceStrings.ResolveString(548615025), s => ShowFileBrowser(s, true, true));
        existsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
    }
    #endregion

    #region Methods

    public new SharePointCommandDownloadFile GetCommand()
    {
        return (SharePointCommandDownloadFile)base.GetCommand();
    }

    public override void ShowProperties()
    {
        // The command's paths are passed to the boxes through Clone() rather than as the command's
        // own instances.
        SetremoteFilePath(GetCommand().RemoteFilePath.Clone());
        SetlocalFolderPath(GetCommand().LocalFolderPath.Clone());
        SetExistsOption(GetCommand().FileExistsOption);
        OnContentReady();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        // The two paths are compared with Equals and the option with !=. Each property that
        // differs adds one entry, so the list holds zero to three entries.
        if (!Getremotepath().Equals(GetCommand().RemoteFilePath))
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542706), GetCommand().RemoteFilePath, Getremotepath());
        }
        if (!Getlocalpath().Equals(GetCommand().LocalFolderPath))
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548544456), GetCommand().LocalFolderPath, Getlocalpath());
        }
        if (GetExistsOption() != GetCommand().FileExistsOption)
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548602873), GetCommand().FileExistsOption, GetExistsOption());
        }
    }

    public override void Apply()
    {
        GetCommand().RemoteFilePath = Getremotepath();
        GetCommand().LocalFolderPath = Getlocalpath();
        GetCommand().FileExistsOption = GetExistsOption();
    }

    /// <summary>
    /// The remote path box's input mode is set from HasBrowser each time content is shown.
    /// </summary>
    public override void OnContentReady()
    {
        remoteFilePathBox.SetInputDateMode(HasBrowser());
    }

    TypifiedText Getremotepath()
    {
        return remoteFilePathBox.TypifiedText;
    }

    void SetremoteFilePath(TypifiedText text)
    {
        remoteFilePathBox.SetValueWithColumns(text, GetFirstInput());
    }

    TypifiedPath Getlocalpath()
    {
        return localFolderPicker.TypifiedPath;
    }

    void SetlocalFolderPath(TypifiedPath path)
    {
        localFolderPicker.SetTypifiedPathWithColumnNames(path, GetFirstInput());
    }

    FileExistsOption GetExistsOption()
    {
        // The selected index is cast straight to the enum, which relies on the box listing the
        // options in the enum's value order.
        return (FileExistsOption)existsOptionBox.SelectedIndex;
    }

    void SetExistsOption(FileExistsOption value)
    {
        existsOptionBox.SelectedIndex = (int)value;
    }

    #endregion
}
