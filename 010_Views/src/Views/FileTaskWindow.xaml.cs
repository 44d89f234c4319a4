/*
 * Deletes a list of files at a location and shows the progress, acting as the view its base class
 * drives. Open sets the location, files and owner before showing it, and RunOnLoaded fills the
 * location and message sections. The delete button creates the task through
 * FileOperationService.DeleteFiles and registers it with SetFileTask. Status, progress, conflict
 * and failure callbacks then update the sections, and state changes end in OnStarted, which
 * recomputes visibility; closing releases the task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Window that deletes files at a location and shows the progress.
/// </summary>
internal sealed partial class FileTaskWindow
{
    List<string> Files = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="FileTaskWindow" /> class.
    /// </summary>
    public FileTaskWindow()
    {
        InitializeComponent();
        PathSection.AddCopyButton(null, false);
    }

    /// <summary>
    /// Gets the files.
    /// </summary>
    public List<string> GetFiles()
    {
        return Files;
    }

    /// <summary>
    /// Sets the files.
    /// </summary>
    public void SetFiles(List<string> files)
    {
        Files = files;
    }

    protected override void RunOnLoaded()
    {
        LocationSection.ShowLocation(Location);
        MessageSection.SetPreviewImage(ResourceStrings.ResolveString(548518668));
        // Expects at least one file: several files show a counted summary with empty detail text,
        // while exactly one shows a single-file message with that file's name as the detail.
        if (GetFiles().Count > 1)
        {
            MessageSection.SetTexts(ResourceStrings.ResolveString(548519723) + ContractsUtil.QuantityString(GetFiles().Count, ResourceStrings.ResolveString(548655183)), string.Empty);
        }
        else
        {
            MessageSection.SetTexts(ResourceStrings.ResolveString(548658810), GetFiles()[0]);
        }
        OnStarted();
    }

    protected override void OnStarted()
    {
        // The info section shows while running when the task cannot be cancelled, and the main
        // grid while running when it can. Once stopped, only the path section and close button
        // stay visible among these.
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), InfoSection);
        WpfUtil.SetVisibility(CanCancel() && !IsStopped(), MainGrid);
        WpfUtil.SetVisibility(IsStopped(), PathSection, CloseButton);
        WpfUtil.SetVisibility(!IsStopped(), LocationSection, MessageSection);
        UpdateButtonLabel(ContinueButton);
    }

    protected override void OnFailed(string message)
    {
        // The failure message goes into the path section, which the following OnStarted call shows
        // only when the task is stopped.
        PathSection.Text = message;
        OnStarted();
    }

    protected override void OnStatusMessage(string message)
    {
        MessageSection.SetTexts(message, string.Empty);
    }

    protected override void OnWaitingForInput(FileTask task)
    {
        FileTaskSection.ShowConflict(task);
        // The conflict section stays hidden when it offers no choices, and
        // FileTaskSection_OnCompleted hides it again when it completes.
        WpfUtil.SetVisibility(FileTaskSection.HasChoices(), FileTaskSection);
    }

    protected override void ApplyProgress(IFileTaskProgress progress)
    {
        ApplyProgress(ProgressSection, progress);
    }

    void DeleteButton_OnClick(object sender, RoutedEventArgs e)
    {
        StartDeletion();
    }

    void ContinueButton_OnClick(object sender, RoutedEventArgs e)
    {
        CloseWindow();
    }

    void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        HideAndDismiss();
    }

    void Window_OnClosed(object sender, EventArgs e)
    {
        ReleaseTask();
    }

    void FileTaskSection_OnCompleted(object sender, EventArgs e)
    {
        WpfUtil.SetVisibility(false, FileTaskSection);
    }

    /// <summary>
    /// Starts deleting the files.
    /// </summary>
    void StartDeletion()
    {
        MessageSection.ShowImages(ResourceStrings.ResolveString(548518056), 7);
        MessageSection.ResetPreview();
        ProgressSection.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548612714)));
        // OnStarted runs after SetFileTask so that the visibility it computes reflects the new
        // task.
        SetFileTask(FileOperationService.DeleteFiles(this));
        OnStarted();
    }

    /// <summary>
    /// Opens the window for the given files at the location.
    /// </summary>
    public static void Open(ILocation location, List<string> files, Window owner)
    {
        FileTaskWindow window = new FileTaskWindow { Location = location };
        window.SetFiles(files);
        window.Owner = owner;
        window.Show();
    }

    /// <summary>
    /// Opens the window for the given location item.
    /// </summary>
    public static void Open(LocationItem item, Window owner)
    {
        // A null item opens no window.
        if (item != null)
        {
            Open(item.Location, item.GetItemNames(), owner);
        }
    }
}
