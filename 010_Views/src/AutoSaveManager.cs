/*
 * Keeps periodic shadow copies of the open project and offers leftover copies back to the user. A
 * single lazily created instance owns a timer whose ticks call IsShadowCopyDue and then
 * SaveShadowCopy. Until the host sets the workflow control, GetProject yields null and nothing is
 * saved. The host also sets the shadow folder. When a project is opened, ResolveRestorePath and
 * PromptUnsavedCopy look for copies and ask whether to use them. MarkSaved, DeleteLastShadowCopy
 * and DeleteStaleCopies remove copies no longer needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using Morph.AutoSave;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;

/// <summary>
/// Handles the shadow copies.
/// </summary>
[SuppressMessage("Style", "IDE0028:Initialisierung der Auflistung vereinfachen", Justification = "<Ausstehend>")]
[SuppressMessage("Style", "IDE0057:Teilzeichenfolge kann verwendet werden", Justification = "Max compatibility")]
[SuppressMessage("Style", "IDE0056:Indexoperator verwenden", Justification = "Max compatibility")]
[SuppressMessage("ReSharper", "UnusedVariable")]
[SuppressMessage("CodeQuality", "IDE0079:Unnötige Unterdrückung entfernen", Justification = "Max compatibility")]
[SuppressMessage("ReSharper", "AssignmentIsFullyDiscarded")]
internal sealed class AutoSaveManager
{
    /// <summary>
    /// Supplies both the project and the owner window for the restore dialogs.
    /// </summary>
    private Morph.Workflow.WorkflowAppControl workflowControl;
    private Action beforeRestoreAction;
    /// <summary>
    /// Time of the last successful copy or save; while null, any changed project is due at once.
    /// </summary>
    private DateTime? lastShadowCopyTime;
    /// <summary>
    /// Together with lastUnsavedCopies, remembers the last dialog outcome so PromptUnsavedCopy can
    /// stay silent when the user ignored the same copies before.
    /// </summary>
    private RestoreChoice lastRestoreChoice;
    private CloneableObservableCollection lastUnsavedCopies;
    private static AutoSaveManager instance;
    private string shadowFolder = string.Empty;

    private AutoSaveManager()
    {
        // The timer created here drives OnTimerTick for the lifetime of the singleton.
        ControlFactory.CreateTimer(1000, true, this.OnTimerTick);
    }

    public Morph.Workflow.WorkflowAppControl GetWorkflowControl() => this.workflowControl;

    public void SetWorkflowControl(Morph.Workflow.WorkflowAppControl control) => this.workflowControl = control;

    public string GetShadowFolder() => this.shadowFolder;

    public void SetShadowFolder(string folder) => this.shadowFolder = folder;

    public Project GetProject() => this.GetWorkflowControl()?.WorkArea?.Project;

    public Action GetBeforeRestoreAction() => this.beforeRestoreAction;

    public void SetBeforeRestoreAction(Action action) => this.beforeRestoreAction = action;

    private void OnTimerTick(object sender, EventArgs e)
    {
        if (this.IsShadowCopyDue())
            this.SaveShadowCopy();
    }

    /// <summary>
    /// After a first copy, another is due only if the project did not change before that copy and
    /// ten minutes have passed. A copy 7 minutes ago gives 7 &lt; 10 and no copy; 11 minutes ago
    /// gives a new one. A null ChangedDateTime skips the change test.
    /// </summary>
    private bool IsShadowCopyDue()
    {
        if (this.GetProject() == null)
            return false;
        if (!this.GetProject().IsChanged)
            return false;
        if (this.lastShadowCopyTime.HasValue)
        {
            if (this.GetProject().ChangedDateTime.HasValue && this.GetProject().ChangedDateTime < this.lastShadowCopyTime)
                return false;
            TimeSpan elapsed = DateTime.Now - this.lastShadowCopyTime.Value;
            if (elapsed.TotalMinutes < 10d)
                return false;
        }
        return true;
    }

    private void SaveShadowCopy()
    {
        if (this.GetProject() == null)
            return;
        try
        {
            LogHelpers.LogShadowCopyPath(this.GetProject(), this.GetShadowFolder());
            this.GetProject().SaveShadowCopy(this.GetShadowFolder());
            // The time is recorded only on success, so after a failure the next tick tries again.
            this.lastShadowCopyTime = DateTime.Now;
        }
        catch (Exception exception)
        {
            // The message differs for a project without a file name. The exception is logged, not
            // rethrown out of the tick handler.
            Loggers.App.Error(exception, string.IsNullOrEmpty(this.GetProject().FileName)
                ? ResourceStrings.ResolveString(548653991)
                : ResourceStrings.ResolveString(548653952) + this.GetProject().FilePath);
        }
    }

    /// <summary>
    /// Removing the copy and resetting the time makes the ten-minute wait in IsShadowCopyDue start
    /// over after a real save.
    /// </summary>
    public void MarkSaved()
    {
        this.DeleteLastShadowCopy();
        this.lastShadowCopyTime = DateTime.Now;
    }

    /// <summary>
    /// Appends a hash of the user's logon name, so each user gets a different copy path for the
    /// same name. ResolveRestorePath rebuilds this same name to find a copy.
    /// </summary>
    public static string BuildShadowCopyPath(string folder, string name)
    {
        string userHash = LicensingUtil.GetUserLogonNameHash();
        string fileName = $"{name}{ResourceStrings.ResolveString(548664351)}{ResourceStrings.ResolveString(548617795)}{userHash}{ResourceStrings.ResolveString(548653895)}";
        return Path.Combine(folder, fileName);
    }

    /// <summary>
    /// Looks for a copy named from the file name without extension in the same folder. It returns
    /// the dialog's restorePath only if the dialog returns true, the result is neither KeepOriginal
    /// nor Cancel, and restore is set; otherwise it returns the original path. The workflow control
    /// must be set when a copy exists, because its MainWindow owns the dialog.
    /// </summary>
    public string ResolveRestorePath(string path)
    {
        string folder = Path.GetDirectoryName(path);
        string fileName = Path.GetFileNameWithoutExtension(path);
        string shadowCopyPath = BuildShadowCopyPath(folder, fileName);
        if (!File.Exists(shadowCopyPath))
            return path;
        FileInfo originalFile = new FileInfo(path);
        FileInfo shadowFile = new FileInfo(shadowCopyPath);
        if (!RestoreShadowCopyDialog.ShowRestoreShadowCopyDialog(originalFile, shadowFile, out RestoreResult result, out string restorePath, out bool restore, this.GetWorkflowControl().MainWindow))
            return path;
        if (result == RestoreResult.KeepOriginal || result == RestoreResult.Cancel || !restore)
            return path;
        return restorePath;
    }

    public void DeleteLastShadowCopy()
    {
        if (this.GetProject() == null || string.IsNullOrEmpty(this.GetProject().LastShadowCopyPath))
            return;
        DeleteShadowCopy(this.GetProject().LastShadowCopyPath);
    }

    /// <summary>
    /// Null or empty paths are ignored, and deletion errors are logged instead of thrown.
    /// </summary>
    public static void DeleteShadowCopy(string path)
    {
        if (string.IsNullOrEmpty(path)) return;
        try
        { if (File.Exists(path)) File.Delete(path); }
        catch (Exception exception)
        { Loggers.App.Error(exception, ResourceStrings.ResolveString(548653948), path); }
    }

    /// <summary>
    /// Returns the chosen copy's full path, or an empty string when nothing is found, the listing
    /// failed, the user declined, or the same copies were already ignored. The lists are compared
    /// item by item in order with ItemEqualityComparer, and GetUnsavedCopies fixes that order.
    /// </summary>
    public string PromptUnsavedCopy()
    {
        CloneableObservableCollection unsavedCopies = this.GetUnsavedCopies();
        if (CollectionUtil.IsListNullOrEmpty(unsavedCopies))
        {
            this.lastUnsavedCopies = null;
            return string.Empty;
        }
        if (this.lastRestoreChoice == RestoreChoice.Ignore
            && this.lastUnsavedCopies != null
            && this.lastUnsavedCopies.SequenceEqual(unsavedCopies, new ItemEqualityComparer()))
            return string.Empty;
        // The host hook runs only when the dialog is about to appear.
        this.GetBeforeRestoreAction()?.Invoke();
        if (RestoreUnsavedCopyDialog.ShowRestoreUnsavedCopyDialog(unsavedCopies, out RestoreChoice choice, out FileVersionEntry selectedCopy, this.GetWorkflowControl().MainWindow))
        {
            if (selectedCopy != null && choice == RestoreChoice.Restore)
                return selectedCopy.GetFullPath();
            // Only a non-restoring choice is remembered; a restore returns earlier and keeps the
            // previous choice.
            this.lastRestoreChoice = choice;
            this.lastUnsavedCopies = unsavedCopies;
        }
        return string.Empty;
    }

    /// <summary>
    /// Skips files whose sequence equals the ID of another running process and sorts the rest
    /// newest first. A failure, such as a missing folder, is logged and yields null, which
    /// PromptUnsavedCopy treats like an empty list.
    /// </summary>
    private CloneableObservableCollection GetUnsavedCopies()
    {
        try
        {
            List<FileVersionEntry> entries = new List<FileVersionEntry>();
            DirectoryInfo directory = new DirectoryInfo(this.GetShadowFolder());
            FileInfo[] files = directory.GetFiles(ResourceStrings.ResolveString(548653842));
            HashSet<int> otherProcessIds = new HashSet<int>();
            foreach (int processId in OperatingSystemUtil.GetOtherMorphProcessIDs())
                otherProcessIds.Add(processId);
            if (!CollectionUtil.IsListNullOrEmpty(files))
            {
                foreach (FileInfo file in files)
                {
                    FileVersionEntry entry = new FileVersionEntry(file);
                    if (!otherProcessIds.Contains(entry.GetSequence()))
                        entries.Add(entry);
                }
            }
            return new CloneableObservableCollection(entries.OrderByDescending(entry => entry.GetLastWriteTime()));
        }
        catch (Exception exception)
        {
            Loggers.App.Error(exception, ResourceStrings.ResolveString(548653830), this.GetShadowFolder());
        }
        return null;
    }

    /// <summary>
    /// Uses the same filter as GetUnsavedCopies. The first failure stops the loop and shows an
    /// error over owner, and files already deleted stay deleted.
    /// </summary>
    public void DeleteStaleCopies(Window owner)
    {
        try
        {
            DirectoryInfo directory = new DirectoryInfo(this.GetShadowFolder());
            FileInfo[] files = directory.GetFiles(ResourceStrings.ResolveString(548653842));
            HashSet<int> otherProcessIds = new HashSet<int>();
            foreach (int processId in OperatingSystemUtil.GetOtherMorphProcessIDs())
                otherProcessIds.Add(processId);
            if (!CollectionUtil.IsListNullOrEmpty(files))
            {
                foreach (FileInfo file in files)
                {
                    FileVersionEntry entry = new FileVersionEntry(file);
                    if (!otherProcessIds.Contains(entry.GetSequence()))
                        file.Delete();
                }
            }
        }
        catch (Exception exception)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548653821) + exception.Message, owner);
        }
    }

    /// <summary>
    /// On failure the error is shown over owner and false is returned.
    /// </summary>
    public static bool TryDeleteCopy(FileVersionEntry entry, Window owner)
    {
        try
        {
            File.Delete(entry.GetFullPath());
            return true;
        }
        catch (Exception exception)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548653717) + exception.Message, owner);
            return false;
        }
    }

    /// <summary>
    /// The constructor is private, so the first call here creates the instance and starts its
    /// timer.
    /// </summary>
    public static AutoSaveManager GetInstance()
    {
        if (instance == null)
            instance = new AutoSaveManager();
        return instance;
    }
}
