using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;

namespace Views;
/// <summary>
/// Interaction logic for OneDriveDownloadFilePage.xaml.
/// </summary>
internal sealed partial class OneDriveDownloadFilePage : PropertyEditorBase
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public OneDriveDownloadFilePage(
        OneDriveCommandDownloadFile c)
        : base(c)
    {
        // The named controls exist only after InitializeComponent, so every setup call below must
        // follow it.
        InitializeComponent();

        this.RemoteFilePathControl.InitialiseTextBlock();
        this.RemoteFilePathControl.SetImageSource(
            Morph.Global.GetImageSource(
                MorphAssetPaths.DoubleOrLongRightArrow),
                @"Recording path:",
                (s) =>
                {
                    // Unlike the folder page, both parsing flags are true for the remote file
                    // path.
                    return GetParsedText(s, true, true);
                });

        // Item order follows the enum, which the index casts in the getter and setter rely on.
        this.FileExistsOptionBox.SetItems<FileExistsOption>(null);
    }

    /// <summary>
    /// Gets the command object behind this user control.
    /// </summary>
    /// <returns>
    /// A OneDriveCommandDownloadFile.
    /// </returns>
    public OneDriveCommandDownloadFile GetCommand()
    {
        return (OneDriveCommandDownloadFile)PropertyGetCommand();
    }

    /// <summary>
    /// Shows the command settings in the UI.
    /// </summary>
    public override void ShowProperties()
    {
        // Clones keep the command unchanged until Apply, so GetPropertyChanges can compare the
        // edits against the stored values.
        SetRemoteFilePath(
            GetCommand().RemoteFilePath.Clone());
        SetLocalFolderPath(
            GetCommand().LocalFolderPath.Clone());
        SetFileExistsOption(
            GetCommand().FileExistsOption);

        RefreshOptions();
    }

    /// <summary>
    /// Compares the user changes with the original and constructs
    /// a message that describes the changes that were made.
    /// </summary>
    /// <param name="message">
    /// The message to then send out to other parts of the UI.
    /// This is used by the history panel to present a summary
    /// of the changes.
    /// </param>
    public override void GetPropertyChanges(ChangeCollector message)
    {
        // An update is recorded only for fields that differ, giving the history panel old and new
        // values.
        if (!GetRemoteFilePath().Equals(GetCommand().RemoteFilePath))
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFile.RemoteFilePath),
                GetCommand().RemoteFilePath,
                GetRemoteFilePath());
        }

        if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFile.LocalFolderPath),
                GetCommand().LocalFolderPath,
                GetLocalFolderPath());
        }

        if (GetFileExistsOption() != GetCommand().FileExistsOption)
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFile.FileExistsOption),
                GetCommand().FileExistsOption,
                GetFileExistsOption());
        }
    }

    /// <summary>
    /// Applies the user changes to the command object behind this
    /// UI.
    /// </summary>
    public override void Apply()
    {
        // Must run after GetPropertyChanges, since this overwrites the values compared there.
        GetCommand().RemoteFilePath =
            GetRemoteFilePath();
        GetCommand().LocalFolderPath =
            GetLocalFolderPath();
        GetCommand().FileExistsOption =
            GetFileExistsOption();
    }

    /// <summary>
    /// Refreshes the drop-down of column names so it matches the current source columns.
    /// </summary>
    public override void RefreshOptions()
    {
        this.RemoteFilePathControl.UpdateDropDownMenu(
            GetDropDownColumnNames());
    }

    #region Wiring up control properties to the UI

    #region RemoteFilePath
    private TypifiedText GetRemoteFilePath()
    {
        return
            this.RemoteFilePathControl.TypifiedText;
    }
    private void SetRemoteFilePath(TypifiedText text)
    {
        this.RemoteFilePathControl.SetText(
            text,
            GetSourceColumnNames());
    }

    #endregion

    #region LocalFolderPath

    private TypifiedPath GetLocalFolderPath()
    {
        return
            this.LocalFolderPathControl.TypifiedPath;
    }
    private void SetLocalFolderPath(
        TypifiedPath path)
    {
        this.LocalFolderPathControl.SetTypifiedPathWithColumnNames(
            path,
            GetSourceColumnNames());
    }

    #endregion

    #region FileExistsOption

    private FileExistsOption GetFileExistsOption()
    {
        // Index-to-enum cast; a selection of -1 gives an undefined FileExistsOption.
        return (FileExistsOption)
            this.FileExistsOptionBox.SelectedIndex;
    }
    private void SetFileExistsOption(FileExistsOption option)
    {
        this.FileExistsOptionBox.SelectedIndex =
            (int)option;
    }

    #endregion

    #endregion
}
