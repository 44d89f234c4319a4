/*
 * A window for choosing where a folder copy goes, starting the copy, and then showing its
 * progress, conflicts and failure. OpenWindow sets the source location, the target location and a
 * display title, then shows the window. On load, RunOnLoaded shows both locations and applies the
 * state-driven visibility rules. Start hands the window to FileOperationService.CopyFolder and
 * stores the returned task. After that, the task-state overrides update the panels, and closing
 * the window releases the task.
 */
using System;
using System.Windows;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;

// ReSharper disable InconsistentNaming
namespace Views;

/// <summary>
/// Interaction logic for Control.CopyDirectory.Target.xaml
/// </summary>
internal sealed partial class Control_CopyDirectory_Target
{
    private ILocation? location;
    private string? displayPath;

    #region Construction

    public Control_CopyDirectory_Target()
    {
        InitializeComponent();

        this.comboBox_OnCopiedFileExists.SetEnumOptionsExcept<OnCopiedFileExists>(null);
        this.errorTile.AddCopyButton(null, false);
    }

    #endregion


    #region Accessors

    public ILocation? GetLocation()
        => location;

    public void SetLocation(ILocation? value)
        => location = value;

    public string? GetDisplayPath()
        => displayPath;

    public void SetDisplayPath(string? value)
        => displayPath = value;

    /// <summary>
    /// The selected index is cast straight to the enum, so the combo's items must keep the enum's
    /// value order; with no selection, -1 is cast as it is.
    /// </summary>
    public OnCopiedFileExists GetConflictOption()
        => (OnCopiedFileExists)this.comboBox_OnCopiedFileExists.SelectedIndex;

    #endregion


    #region Task state

    protected override void RunOnLoaded()
    {
        sourceView.ShowLocation(Location);
        preview.ShowImages(ResourceStrings.ResolveString(548518056), 7);
        preview.SetTexts(ResourceStrings.ResolveString(548518010), GetDisplayPath());
        // GetLocation holds the copy target, while the inherited Location property is the source
        // shown above.
        TargetView.ShowLocation(GetLocation());
        OnStarted();
    }

    protected override void OnStarted()
    {
        // Visibility follows the two predicates: when CanCancel and IsStopped are both false,
        // target, options and hint show; when CanCancel is true and the task is not stopped, the
        // progress grid shows; when IsStopped is true, only the error tile and dismiss button
        // remain of these, and source and preview hide.
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), [TargetView, grid_Options]);
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), [label_Hint]);
        WpfUtil.SetVisibility(CanCancel() && !IsStopped(), [grid_Progress]);
        WpfUtil.SetVisibility(IsStopped(), [errorTile, button_Dismiss]);
        WpfUtil.SetVisibility(!IsStopped(), [sourceView, preview]);
        UpdateButtonLabel(button_Close);
    }

    protected override void OnFailed(string message)
    {
        errorTile.Text = message;
        // The message is set before the visibility rules rerun, so the error tile already has its
        // text if the task reports itself stopped.
        OnStarted();
    }

    protected override void OnStatusMessage(string text)
        => preview.SetTexts(text, string.Empty);

    protected override void OnWaitingForInput(FileTask fileTask)
    {
        conflictChoice.ShowConflict(fileTask);
        // The chooser is shown only when ShowConflict left choices to offer, and
        // conflictChoice_Completed hides it again.
        WpfUtil.SetVisibility(conflictChoice.HasChoices(), [conflictChoice]);
    }

    protected override void ApplyProgress(IFileTaskProgress progress)
        => ApplyProgress(progressPanel, progress);

    #endregion


    #region Events

    private void button_Start_Click(object sender, RoutedEventArgs e)
        => Start();

    private void button_Close_Click(object sender, RoutedEventArgs e)
        => CloseWindow();

    private void button_Dismiss_Click(object sender, RoutedEventArgs e)
        => HideAndDismiss();

    private void Window_Closed(object? sender, EventArgs e)
        => ReleaseTask();

    private void conflictChoice_Completed(object? sender, EventArgs e)
        => WpfUtil.SetVisibility(false, [conflictChoice]);

    #endregion


    private void Start()
    {
        progressPanel.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));
        // The null-forgiving operator relies on OpenWindow having set the target before the user
        // can press Start.
        progressPanel.SetLabelText(GetLocation()!.DisplayPath);
        preview.ResetPreview();
        // The task is stored before OnStarted runs, so the visibility rules read the new task's
        // state.
        SetFileTask(FileOperationService.CopyFolder(this));
        OnStarted();
    }


    #region Startup

    public static void OpenWindow(ILocation location, string title, ILocation rootLocation, Window owner)
    {
        // The clicked location becomes the source and rootLocation becomes the target; both must
        // be set before Show, because RunOnLoaded reads them.
        var f = new Control_CopyDirectory_Target { Location = location };
        f.SetLocation(rootLocation);
        f.SetDisplayPath(title);
        f.Owner = owner;
        f.Show();
    }

    public static void OpenWindowForItem(LocationItem? model, ILocation rootLocation, Window owner)
    {
        // A null item opens nothing.
        if (null != model)
        {
            OpenWindow(model.Location, model.GetCaption(), rootLocation, owner);
        }
    }
    #endregion
}
