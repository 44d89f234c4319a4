/*
 * Window that imports a list of local paths into a target location and shows the import's
 * progress, conflicts and failure. ShowWindow builds it, putting the source in the base Location
 * property and the target in the window's own location field, and then shows it without blocking.
 * On load, the window shows the source, the target and a summary of the paths, and OnStarted sets
 * the panels from the task state. A button click starts the transfer through FileOperationService,
 * passing this window and storing the returned task. After that, the base class reports back
 * through the status, waiting-for-input, progress and failure overrides.
 */
namespace Views;

using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;
using WpfUtil = Morph.CSContracts.Util.WpfUtil;

/// <summary>
/// Interaction logic for ImportIntoFileManager.xaml
/// </summary>
internal sealed partial class DownloadConflictWindow
{
    /// <summary>
    /// Target location; it is separate from the base Location property, which holds the source
    /// shown in SourceLocationPanel.
    /// </summary>
    ILocation _location;
    List<string> _localPaths = [];

    public DownloadConflictWindow()
    {
        InitializeComponent();

        ConflictOptionSelector.SetEnumOptionsExcept<OnDownloadedFileExists>(null);

        MessageInput.AddCopyButton(null, false);
    }

    public ILocation GetLocation()
    {
        return _location;
    }

    public void SetLocation(ILocation location)
    {
        _location = location;
    }

    public List<string> GetPaths()
    {
        return _localPaths;
    }

    public void SetPaths(List<string> localPaths)
    {
        _localPaths = localPaths;
    }

    protected override void RunOnLoaded()
    {
        SourceLocationPanel.ShowLocation(Location);
        StatusMessage.ShowImages(Localizer.Localize("You are about to import the"), 7);
        // With several paths the summary gets a count, for example 3 paths gives the prompt
        // followed by the quantity string for 3 "path". Otherwise the single path is shown, so the
        // list is expected to hold at least one entry.
        if (GetPaths().Count > 1)
        {
            StatusMessage.SetTexts(Localizer.Localize("You are about to import the") + ContractsUtil.QuantityString(GetPaths().Count, "path"), string.Empty);
        }
        else
        {
            StatusMessage.SetTexts(Localizer.Localize("You are about to import the"), GetPaths()[0]);
        }

        ResultLocationPanel.ShowLocation(GetLocation());
        OnStarted();
    }

    protected override void OnStarted()
    {
        // Before the task can be cancelled, the result location, content and apply-to-all panels
        // are shown. While it can be cancelled, only progress is shown. Once it is stopped, the
        // message box and skip button appear and the source and status are hidden.
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), ResultLocationPanel, ContentGrid);
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), ApplyToAllPanel);
        WpfUtil.SetVisibility(CanCancel() && !IsStopped(), ProgressGrid);
        WpfUtil.SetVisibility(IsStopped(), MessageInput, SkipButton);
        WpfUtil.SetVisibility(!IsStopped(), SourceLocationPanel, StatusMessage);

        UpdateButtonLabel(DefaultButton);
    }

    protected override void OnFailed(string info)
    {
        MessageInput.Text = info;
        // Visibility is re-evaluated so the failure text becomes visible with the stopped layout.
        OnStarted();
    }

    protected override void OnStatusMessage(string t)
    {
        StatusMessage.SetTexts(t, string.Empty);
    }

    protected override void OnWaitingForInput(FileTask t)
    {
        TaskPanel.ShowConflict(t);
        // The conflict panel stays hidden when the conflict offers no choices.
        WpfUtil.SetVisibility(TaskPanel.HasChoices(), TaskPanel);
    }

    protected override void ApplyProgress(IFileTaskProgress fileTaskProgress)
    {
        ApplyProgress(ProgressPanel, fileTaskProgress);
    }

    private void BtnWorkItem_Click(object sender, RoutedEventArgs e)
    {
        StartDownload();
    }

    private void BtnWorkItemUrl_Click(object sender, RoutedEventArgs e)
    {
        HideAndDismiss();
    }

    private void DefaultButton_Click(object sender, RoutedEventArgs e)
    {
        CloseWindow();
    }

    private void CtlFileTaskFiles_BeforeFileTaskStarted(object sender, System.EventArgs e)
    {
        ReleaseTask();
    }

    private void CtlFileTaskFiles_AfterFileTaskStarted(object sender, System.EventArgs e)
    {
        WpfUtil.SetVisibility(false, TaskPanel);
    }

    /// <summary>
    ///  Gets the action when a downloaded file already exists
    /// </summary>
    public OnDownloadedFileExists GetConflictOption()
    {
        // The selected index is cast straight to the enum, which relies on the constructor
        // excluding no options.
        return (OnDownloadedFileExists)ConflictOptionSelector.SelectedIndex;
    }

    private void StartDownload()
    {
        ProgressPanel.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));
        ProgressPanel.SetLabelText(GetLocation().DisplayPath);
        StatusMessage.ResetPreview();
        // The window itself is handed to the service, and OnStarted then switches the layout to
        // the running state.
        SetFileTask(FileOperationService.StartDownloadFilesToFolder(this));
        OnStarted();
    }

    /// <summary>
    /// Shows the window. Unlike the standard windows MessageBox.Show, returns immediately.
    /// </summary>
    public static void ShowWindow(ILocation location, List<string> localPaths, ILocation targetLocation, Window owner)
    {
        // Location receives the source while SetLocation receives the target, so the two location
        // arguments are easy to swap by mistake.
        DownloadConflictWindow j = new()
        {
            Location = location,
        };
        j.SetLocation(targetLocation);
        j.SetPaths(localPaths);
        j.Owner = owner;
        // Show, not ShowDialog, so the call returns while the window stays open.
        j.Show();
    }

    /// <summary>
    /// Shows the window. Unlike the standard windows MessageBox.Show, returns immediately.
    /// </summary>
    public static void ShowWindow(LocationItem item, ILocation treeLocation, Window owner)
    {
        // A null item opens nothing.
        if (item != null)
        {
            ShowWindow(item.Location, item.GetItemNames(), treeLocation, owner);
        }
    }
}
