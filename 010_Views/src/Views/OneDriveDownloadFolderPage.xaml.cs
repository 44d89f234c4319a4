using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;

namespace Views;
/// <summary>
/// Interaction logic for OneDriveDownloadFolderPage.xaml.
/// </summary>
internal sealed partial class OneDriveDownloadFolderPage : PropertyEditorBase
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public OneDriveDownloadFolderPage(
        OneDriveCommandDownloadFolder c)
        : base(c)
    {
        // The named controls exist only after InitializeComponent, so every setup call below must
        // follow it.
        InitializeComponent();

        this.RemoteFolderPathControl.InitialiseTextBlock();
        this.RemoteFolderPathControl.SetImageSource(
            Morph.Global.GetImageSource(
                MorphAssetPaths.DoubleOrLongRightArrow),
                @"M",
                (s) =>
                {
                    // Paths are parsed with both flags false, unlike the file page, which passes
                    // true for both.
                    return GetParsedText(s);
                });
        this.RemoteFolderPathControl.SetTitle(@"Remote Folder Path:");

        // The combo box items follow the enum order, which the index casts in the getter and
        // setter below rely on.
        this.ExistsOptionBox.SetItems<DownloadFolderExistsOption>(null);
    }

    /// <summary>
    /// Gets the command object behind this user control.
    /// </summary>
    /// <returns>
    /// A OneDriveCommandDownloadFolder.
    /// </returns>
    public OneDriveCommandDownloadFolder GetCommand()
    {
        // The cast holds because the constructor only accepts a OneDriveCommandDownloadFolder and
        // passes it to the base.
        return (OneDriveCommandDownloadFolder)PropertyGetCommand();
    }

    /// <summary>
    /// Shows the command settings in the UI.
    /// </summary>
    public override void ShowProperties()
    {
        // Clones are shown so that edits in the controls do not change the command before Apply,
        // and GetPropertyChanges can still compare against the originals.
        SetRemoteFolderPath(
            GetCommand().RemoteFolderPath.Clone());
        SetLocalFolderPath(
            GetCommand().LocalFolderPath.Clone());
        SetDownloadFolderExistsOption(
            GetCommand().DownloadFolderExistsOption);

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
        // An update is recorded only for a field that differs from the command, so an unchanged
        // page adds nothing to the history.
        if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFolder.RemoteFolderPath),
                GetCommand().RemoteFolderPath,
                GetRemoteFolderPath());
        }

        if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFolder.LocalFolderPath),
                GetCommand().LocalFolderPath,
                GetLocalFolderPath());
        }

        if (GetDownloadFolderExistsOption() !=
            GetCommand().DownloadFolderExistsOption)
        {
            message.AddUpdate(
                GetCommand(),
                nameof(OneDriveCommandDownloadFolder.DownloadFolderExistsOption),
                GetCommand().DownloadFolderExistsOption,
                GetDownloadFolderExistsOption());
        }
    }

    /// <summary>
    /// Applies the user changes to the command object behind this
    /// UI.
    /// </summary>
    public override void Apply()
    {
        // Apply writes every field back, changed or not, so it must run after GetPropertyChanges
        // or no differences would be found.
        GetCommand().RemoteFolderPath =
            GetRemoteFolderPath();
        GetCommand().LocalFolderPath =
            GetLocalFolderPath();
        GetCommand().DownloadFolderExistsOption =
            GetDownloadFolderExistsOption();
    }

    private string GetParsedText(string text)
    {
        return GetParsedText(
            text,
            false,
            false);
    }

    #region Wiring up control properties to the UI

    #region RemoteFolderPath

    private TypifiedText GetRemoteFolderPath()
    {
        return
            this.RemoteFolderPathControl.TypifiedText;
    }
    private void SetRemoteFolderPath(TypifiedText text)
    {
        this.RemoteFolderPathControl.SetText(
            text,
            GetSourceColumnNames());
    }

    #endregion

    #region LocalFolderPath

    private TypifiedPath GetLocalFolderPath()
    {
        return
            this.EditBoxLocalFolderPath.TypifiedPath;
    }
    private void SetLocalFolderPath(TypifiedPath path)
    {
        this.EditBoxLocalFolderPath.SetTypifiedPathWithColumnNames(
            path,
            GetSourceColumnNames());
    }

    #endregion

    #region DownloadFolderExistsOption

    private DownloadFolderExistsOption GetDownloadFolderExistsOption()
    {
        // The selected index is cast straight to the enum, so the item order must match the enum
        // values; with no selection the index is -1, which is not a defined value.
        return (DownloadFolderExistsOption)
            this.ExistsOptionBox.SelectedIndex;
    }
    private void SetDownloadFolderExistsOption(DownloadFolderExistsOption option)
    {
        // Relies on the same order as SetItems, so the enum value becomes the row to select.
        this.ExistsOptionBox.SelectedIndex =
            (int)option;
    }

    #endregion

    #endregion
}
