/*
 * Collects an archive name and a collision choice for a set of paths in one location, then starts
 * a zip task and tracks its progress. Open and OpenSelection set the files, location and owner
 * before Show, because RunOnLoaded reads them. StartZipping validates the name, then passes the
 * window itself, whose getters expose the name, files and collision choice, to the zip service.
 * Base-class callbacks then report status, failures and conflicts, and OnStarted recomputes which
 * controls are shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
namespace Views;
internal sealed partial class ZipFileDialog
    : FileTaskWindowBase
{
    /// <summary>
    /// SetSelectedFiles stores the caller's list reference, not a copy.
    /// </summary>
    private List<string> Paths = new();
    public ZipFileDialog()
    {
        InitializeComponent();
        cmbWpfZipFileCollisionResolution.SetEnumOptionsExcept<ZipFileCollisionResolution>(null);
        typWpfCopyOutputDirectory.AddCopyButton(null, false);
    }
    public List<string> GetSelectedFiles()
    {
        return Paths;
    }
    public void SetSelectedFiles(List<string> value)
    {
        Paths = value;
    }
    protected override void RunOnLoaded()
    {
        LocationHeader.ShowLocation(Location);
        // With exactly one file, its name without extension pre-fills the archive name, so
        // "report.txt" gives "report". Zero or several files leave the box unchanged.
        if (GetSelectedFiles().Count == 1)
        {
            SetFileName(FileSystemUtil.SafeGetFileNameWithoutExtension(GetSelectedFiles()[0]));
        }
        OnStarted();
    }
    protected override void OnStarted()
    {
        // Before the task can be cancelled, the zip button and name inputs show. While it can be
        // cancelled, the progress grid shows. Once it has stopped, the output box and hide button
        // show and the header hides.
        WpfUtil.SetVisibility(!IsStopped(), LocationHeader);
        WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), btnWpfZip, SourceLabel, FileNameBox, tblWpfZipFileNameCaption);
        WpfUtil.SetVisibility(CanCancel() && !IsStopped(), grdWpfCopyOutput);
        WpfUtil.SetVisibility(IsStopped(), typWpfCopyOutputDirectory, btnWpfHide);
        UpdateButtonLabel(btnWpfOk);
    }
    protected override void OnFailed(string value)
    {
        // The failure text goes into the output box, and OnStarted then reapplies visibility for
        // the new state.
        typWpfCopyOutputDirectory.Text = value;
        OnStarted();
    }
    protected override void OnStatusMessage(string value)
    {
        tblWpfStatus.SetTexts(value, string.Empty);
    }
    protected override void OnWaitingForInput(FileTask value)
    {
        dlgWpfConflictChoice.ShowConflict(value);
        // The conflict panel is visible only when the task offers choices.
        WpfUtil.SetVisibility(dlgWpfConflictChoice.HasChoices(), dlgWpfConflictChoice);
    }
    private bool DoValidateRequirements()
    {
        if (!FileNameBox.ValidateInput(ResourceStrings.ResolveString(548517862), false, null, false))
        {
            return false;
        }

        return true;
    }
    private void StartZipping()
    {
        // An invalid name stops here, before any status text or task is set.
        if (!DoValidateRequirements())
        {
            return;
        }

        tblWpfStatus.SetTexts(ResourceStrings.ResolveString(548517778), GetFileName());
        SetFileTask(FileOperationService.ZipFiles(this));
        OnStarted();
    }
    private void btnWpfZip_Click(object sender, RoutedEventArgs e)
    {
        StartZipping();
    }
    private void btnWpfHide_Click(object sender, RoutedEventArgs e)
    {
        HideAndDismiss();
    }
    private void btnWpfOk_Click(object sender, RoutedEventArgs e)
    {
        CloseWindow();
    }
    private void dlgWpfConflictChoice_Closed(object sender, EventArgs e)
    {
        WpfUtil.SetVisibility(false, dlgWpfConflictChoice);
    }
    public string GetFileName()
    {
        // Surrounding spaces are trimmed off before the name reaches the task.
        return FileNameBox.Text.Trim();
    }
    public void SetFileName(string value)
    {
        FileNameBox.Text = value;
    }
    public ZipFileCollisionResolution GetCollisionResolution()
    {
        // The index maps directly onto the enum, so the combo's item order must match its values.
        return (ZipFileCollisionResolution)cmbWpfZipFileCollisionResolution.SelectedIndex;
    }
    public static void Open(ILocation value, List<string> paths, Window owner)
    {
        ZipFileDialog v_Win = new();
        v_Win.SetSelectedFiles(paths);
        v_Win.Location = value;
        v_Win.Owner = owner;
        v_Win.Show();
    }
    public static void OpenSelection(LocationItem value, Window owner)
    {
        // A null selection is ignored and opens no window.
        if (value != null)
        {
            Open(value.Location, value.GetItemNames(), owner);
        }
    }
}
