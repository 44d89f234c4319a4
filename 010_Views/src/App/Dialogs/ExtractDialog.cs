/*
 * A window for extracting a list of file names from a location. It collects a target path and a
 * collision option, then starts a task built by WindowHelper.CreateTask from the dialog itself.
 * UpdateVisibility switches between three states: input while idle, a result grid while running,
 * and an error panel with the secondary button when an error is shown. OpenForLocation hands over
 * the file names, location and owner before showing the window.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Dialogs;

internal sealed partial class ExtractDialog : BaseWindow
{
    public ExtractDialog()
    {
        InitializeComponent();
        this.CollisionBox.Populate<ZipFileCollisionResolution>(null);
        this.ErrorPanel.Setup(null, false);
    }

    private List<string> fileNames = new List<string>();

    public List<string> GetFileNames()
    {
        return this.fileNames;
    }

    /// <summary>
    /// Stores the caller's list reference itself, so later changes the caller makes to that list
    /// are seen by GetFileNames.
    /// </summary>
    public void SetFileNames(List<string> b)
    {
        this.fileNames = b;
    }

    protected override void InitializeDialog()
    {
        this.HeaderPanel.SetLocation(Location);
        // The path box is prefilled from the file's name only when exactly one file is being
        // extracted. With zero or several files it keeps its current text.
        if (this.GetFileNames().Count == 1)
        {
            this.SetTargetPath(FileSystemUtil.SafeGetFileNameWithoutExtension(this.GetFileNames()[0]));
        }
        this.UpdateVisibility();
    }
    protected override void UpdateVisibility()
    {
        WpfUtil.SetVisibility(!this.HasError(), this.HeaderPanel);
        // The input controls show only while idle and error-free, and the result grid only while
        // running without an error. Any error hides both, along with the header.
        WpfUtil.SetVisibility(!this.IsRunning() && !this.HasError(), this.ExtractButton, this.PathLabel, this.PathBox, this.CollisionLabel, this.CollisionBox);
        WpfUtil.SetVisibility(this.IsRunning() && !this.HasError(), this.ResultGrid);
        WpfUtil.SetVisibility(this.HasError(), this.ErrorPanel, this.SecondaryButton);
        this.UpdatePrimaryButton(this.PrimaryButton);
    }

    protected override void ShowError(string b)
    {
        // The message is set before visibility is recomputed, so the panel becomes visible already
        // holding the text.
        this.ErrorPanel.Text = b;
        this.UpdateVisibility();
    }

    protected override void LogStatus(string b)
    {
        this.Status.SetStatus(b, String.Empty);
    }

    protected override void ShowFileTask(FileTask b)
    {
        this.FileTaskPanel.SetTask(b);
        WpfUtil.SetVisibility(this.FileTaskPanel.HasTask(), this.FileTaskPanel);
    }

    #region Parameter Input
    
    private bool ValidateInput()
    {
        if (!this.PathBox.Validate("Zip name", false, null, false))
        {
            return false;
        }
        return true;
    }

    private void Submit()
    {
        // When PathBox validation fails, nothing is started and the visibility state is left
        // unchanged.
        if (!this.ValidateInput())
        {
            return;
        }
        this.Status.SetStatus("Zipping", this.GetTargetPath());
        this.StartTask(WindowHelper.CreateTask(this));
        // Visibility is recomputed after StartTask so the controls reflect the state once the task
        // has begun.
        this.UpdateVisibility();
    }
    #endregion

    #region Event handlers

    private void OnExtractClick(object b, System.Windows.RoutedEventArgs d)
    {
        this.Submit();
    }

    private void OnSecondaryClick(object b, System.Windows.RoutedEventArgs d)
    {
        this.OnSecondaryAction();
    }

    private void OnPrimaryClick(object b, System.Windows.RoutedEventArgs d)
    {
        this.OnPrimaryAction();
    }

    private void OnFileTaskDismissed(object b, System.EventArgs d)
    {
        WpfUtil.SetVisibility(false, this.FileTaskPanel);
    }
    #endregion

    public string GetTargetPath()
    {
        return this.PathBox.Text.Trim();
    }

    public void SetTargetPath(string b)
    {
        this.PathBox.Text = b;
    }

    public ZipFileCollisionResolution GetCollisionResolution()
    {
        // The selected index is cast straight to the enum, so the box's item order must match the
        // enum's numeric values.
        return (ZipFileCollisionResolution)this.CollisionBox.SelectedIndex;
    }

    public static void OpenForLocation(ILocation b, List<string> d, Window e)
    {
        var s = new ExtractDialog();
        s.SetFileNames(d);
        s.Location = b;
        s.Owner = e;
        // Location, file names and owner are assigned before Show so they are in place when the
        // window initialises.
        s.Show();
    }

    public static void OpenForJob(ConnectionInfo b, Window d)
    {
        // A null connection info opens no dialog.
        if (b is not null)
        {
            ExtractDialog.OpenForLocation(b.Location, b.GetFileNames(), d);
        }
    }
}
