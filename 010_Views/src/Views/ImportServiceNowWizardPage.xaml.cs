/*
 * Runs and shows a copy of a list of files from a source location to a target location. The static
 * ShowFileLocation sets the source location, both path lists, the target location and the owner,
 * then shows the window without blocking. On Loaded, Update starts a file task that
 * FileOperationService.CopyListOfFiles creates from the window itself. The overrides handle start,
 * failure, status messages, conflicts and progress, and several of them end by calling OnStarted,
 * which picks the visible panels from CanCancel and IsStopped. Closing the window releases the
 * task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Wpf.Common.Utils;


namespace Views;

internal sealed partial class FileLocationWindow : FileTaskWindowBase
{
    public FileLocationWindow()
    {
        InitializeComponent();
        conflictOptions.SetEnumOptionsExcept<OnCopiedFileExists>(null);
        pathTextBox.AddCopyButton(null, false);
    }

    public Morph.DataDrivers.FileManager.Locations.ILocation GetLocation()
    {
        return _targetLocation;
    }

    public void SetLocation(Morph.DataDrivers.FileManager.Locations.ILocation targetLocation)
    {
        _targetLocation = targetLocation;
    }

    private Morph.DataDrivers.FileManager.Locations.ILocation _targetLocation;

    public List<string> GetPathsToCopy()
    {
        return _sourcePaths;
    }

    public void SetPathsToCopy(List<string> sourcePaths)
    {
        _sourcePaths = sourcePaths;
    }

    private List<string> _sourcePaths = new();

    public List<string> GetPathsToSkip()
    {
        return _targetPaths;
    }

    public void SetPathsToSkip(List<string> targetPaths)
    {
        _targetPaths = targetPaths;
    }

    private List<string> _targetPaths = new();

    protected override void RunOnLoaded()
    {
        SourcePathView.ShowLocation(Location);
        MessagePanel.ShowImages(Localizer.LocalizeString(Localizer.LocalizedStringMorph.MultiDirectoryPathCount), 7);

        // More than one entry shows a count line; otherwise the single entry is shown by name, so
        // the list needs at least one entry here.
        if (GetPathsToSkip().Count > 1)
        {
            MessagePanel.SetTexts(
                Localizer.LocalizeString(Localizer.LocalizedStringMorph.MultipleConversions)
                + ContractsUtil.QuantityString(GetPathsToSkip().Count, Localizer.LocalizeString(Localizer.LocalizedStringMorph.files)),
                string.Empty);
        }
        else
        {
            MessagePanel.SetTexts(
                Localizer.LocalizeString(Localizer.LocalizedStringMorph.OneConversion),
                GetPathsToSkip()[0]);
        }

        TargetPathView.ShowLocation(GetLocation());

        OnStarted();
    }

    /// <summary>
    /// Three states follow. While the task can be cancelled and is not stopped, the task grid,
    /// source view and message panel show. When it can no longer be cancelled and is not stopped,
    /// the target view, target grid and summary replace the task grid, while the source view and
    /// message panel stay. Once stopped, only the path box and the secondary button remain of these
    /// controls.
    /// </summary>
    protected override void OnStarted()
    {
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(),
            TargetPathView,
            TargetGrid);

        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(),
            summaryPanel);

        WpfUtil.SetVisibility(CanCancel() && !IsStopped(),
            TaskGrid);

        WpfUtil.SetVisibility(IsStopped(),
            pathTextBox, SecondaryButton);

        WpfUtil.SetVisibility(!IsStopped(),
            SourcePathView, MessagePanel);

        UpdateButtonLabel(PrimaryButton);
    }

    protected override void OnFailed(string label)
    {
        // The path box shows only when IsStopped is true, so this text becomes visible once
        // OnStarted finds the task stopped.
        pathTextBox.Text = label;
        OnStarted();
    }

    protected override void OnStatusMessage(string input)
    {
        MessagePanel.SetTexts(input, string.Empty);
    }

    protected override void OnWaitingForInput(Morph.DataDrivers.FileManager.FileTask fileTask)
    {
        fileTaskView.ShowConflict(fileTask);
        WpfUtil.SetVisibility(fileTaskView.HasChoices(), fileTaskView);
    }

    protected override void ApplyProgress(Morph.DataDrivers.FileManager.Progress.IFileTaskProgress p)
    {
        ApplyProgress(PreparationProgress, p);
    }

    private void Window_OnLoaded(object sender, RoutedEventArgs e)
    {
        Update();
    }

    private void SecondaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        HideAndDismiss();
    }

    private void Window_OnClosed(object? sender, EventArgs e)
    {
        ReleaseTask();
    }

    private void Window_OnContentRendered(object? sender, EventArgs e)
    {
        // Runs after the first render and hides the conflict view until OnWaitingForInput shows it
        // for a conflict that has choices.
        WpfUtil.SetVisibility(false, fileTaskView);
    }

    private void PrimaryButton_OnClick(object sender, RoutedEventArgs e)
    {
        CloseWindow();
    }

    public OnCopiedFileExists GetConflictOption()
    {
        // Uses the same index-to-enum mapping as the constructor's fill of the conflict box, which
        // lists the enum's members in order.
        return (OnCopiedFileExists)conflictOptions.SelectedIndex;
    }

    private void Update()
    {
        PreparationProgress.SetThumbnail(ResourceLoader.GetImage(Localizer.LocalizeString(Localizer.LocalizedStringMorph.CopyFilesPreparationStatus)));
        PreparationProgress.SetLabelText(GetLocation().DisplayPath);

        MessagePanel.ResetPreview();

        // The window itself is passed to the service. ShowFileLocation sets the paths and
        // locations before Show, so they are in place when Loaded runs this.
        SetFileTask(FileOperationService.CopyListOfFiles(this));
        OnStarted();
    }

    public static void ShowFileLocation(
        Morph.DataDrivers.FileManager.Locations.ILocation sourceLocation,
        List<string> sourcePaths,
        List<string> targetPaths,
        Morph.DataDrivers.FileManager.Locations.ILocation targetLocation, Window owner)
    {
        var window = new FileLocationWindow { Location = sourceLocation };
        window.SetPathsToCopy(sourcePaths);
        window.SetPathsToSkip(targetPaths);
        window.SetLocation(targetLocation);
        window.Owner = owner;
        window.Show();
    }

    /// <summary>
    /// A null item opens nothing. Otherwise the item's paths become the paths to copy and its names
    /// become the paths to skip.
    /// </summary>
    public static void ShowFileLocation(LocationItem? locationItem, Morph.DataDrivers.FileManager.Locations.ILocation targetLocation, Window owner)
    {
        if (locationItem != null)
        {
            ShowFileLocation(locationItem.Location,
                locationItem.GetItemPaths(),
                locationItem.GetItemNames(),
                targetLocation, owner);
        }
    }
}
