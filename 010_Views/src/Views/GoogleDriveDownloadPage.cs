/*
 * An editor page for a Google Drive download command that handles its remote file path, local
 * folder path and file-exists option. ShowProperties loads the controls from the command,
 * GetPropertyChanges compares the control values with the command's, and Apply writes the control
 * values back. Within this page the command is only modified in Apply, so changes can be listed
 * before they are stored.
 */
namespace Views;

using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

internal sealed partial class GoogleDriveDownloadPage : GoogleDriveEditorBase
{
    public GoogleDriveDownloadPage(GoogleDriveCommandDownloadFile b) : base(b)
    {
        InitializeComponent();
        RemoteFilePathBox.HideBrowseButton();
        // This adds an extra button to the remote path box, and its handler passes the box's value
        // through ResolveText.
        RemoteFilePathBox.AddButton(
            Morph.Global.GetImageSource(LocalizedText.Get(-1438940998)), 
            LocalizedText.Get(-1438941047),
            d => ResolveText(d, true, true));
        // The items come from the enum, so SelectedIndex is read and written directly as the enum
        // value. This holds only while the list order matches the enum's underlying values: for
        // example, index 1 maps to value 1.
        FileExistsOptionBox.FillWithEnum<FileExistsOption>(null);
            
    }

    public GoogleDriveCommandDownloadFile GetCommand() => (GoogleDriveCommandDownloadFile)GetEditedCommand();

    public override void ShowProperties()
    {
        SetRemoteFilePath(GetCommand().RemoteFilePath.Clone());
        SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
        SetFileExistsOption(GetCommand().FileExistsOption);

        // Suggestions are refreshed after the path is set and draw on the same column context.
        RefreshRemoteFilePathOptions();
    }


    /// <summary>
    /// Each field is recorded only when it differs, with the command's current value as the old
    /// value and the control's value as the new one.
    /// </summary>
    public override void GetPropertyChanges(ChangeCollector b)
    {
        if (!GetRemoteFilePath().Equals(GetCommand().RemoteFilePath))
            b.AddChange(GetCommand(), LocalizedText.Get(-1438995702), GetCommand().RemoteFilePath, GetRemoteFilePath());

        if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            b.AddChange(GetCommand(), LocalizedText.Get(-1438995408), GetCommand().LocalFolderPath, GetLocalFolderPath());

        if (GetFileExistsOption() != GetCommand().FileExistsOption)
            b.AddChange(GetCommand(), LocalizedText.Get(-1438928895), GetCommand().FileExistsOption, GetFileExistsOption());
    }

    public override void Apply()
    {
        // Every field is assigned even when unchanged.
        GetCommand().RemoteFilePath = GetRemoteFilePath();
        GetCommand().LocalFolderPath = GetLocalFolderPath();
        GetCommand().FileExistsOption = GetFileExistsOption();
    }

    public override void RefreshRemoteFilePathOptions()
    {
        RemoteFilePathBox.SetSuggestions(GetSuggestions());
    }

    private TypifiedText GetRemoteFilePath() => RemoteFilePathBox.TypifiedText;
    private void SetRemoteFilePath(TypifiedText b) => RemoteFilePathBox.SetTypifiedText(b, GetColumnNames());

    private TypifiedPath GetLocalFolderPath() => LocalFolderBox.TypifiedPath;
    private void SetLocalFolderPath(TypifiedPath b) => LocalFolderBox.SetTypifiedPathWithColumnNames(b, GetColumnNames());
    private FileExistsOption GetFileExistsOption() => (FileExistsOption)FileExistsOptionBox.SelectedIndex;

    private void SetFileExistsOption(FileExistsOption b) => FileExistsOptionBox.SelectedIndex = (int)b;

}
