internal abstract class FileTaskWindowBase : System.Windows.Window {
    private Morph.DataDrivers.FileManager.Locations.ILocation location;
    private Morph.DataDrivers.FileManager.FileTask fileTask;
    protected abstract void RunOnLoaded();
    public FileTaskWindowBase() {
        // Placement is read in the constructor so the saved size and location apply before the
        // window is first shown.
        RestoreWindowPlacement();
        // Input to the owner is blocked only once the window is loaded, and released again in
        // OnClosing.
        base.Loaded += (sender, args) => {
            if (base.Owner is BlockableWindow owner) {
                owner.BlockInput();
            }
            RunOnLoaded();
        };
    }
    public Morph.DataDrivers.FileManager.Locations.ILocation Location {
        get {
            return location;
        }
        set {
            location = value;
        }
    }
    public Morph.DataDrivers.FileManager.FileTask GetFileTask() {
        return fileTask;
    }
    public void SetFileTask(Morph.DataDrivers.FileManager.FileTask task) {
        fileTask = task;
    }
    protected override void OnInitialized(System.EventArgs e) {
        base.OnInitialized(e);
        base.ShowInTaskbar = false;
        base.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        base.SnapsToDevicePixels = true;
        System.Windows.Media.TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);
        base.SizeToContent = System.Windows.SizeToContent.Manual;
        base.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        base.UseLayoutRounding = false;
    }
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
        base.OnClosing(e);
        if (base.Owner is BlockableWindow owner) {
            owner.UnblockInput();
        }
        // A closing request while a task is still cancellable or has failed only hides the window,
        // so the task keeps its window for progress and later reopening; the owner was already
        // unblocked above.
        if (GetFileTask() != null) {
            if (CanCancel() || IsStopped()) {
                e.Cancel = true;
                base.Hide();
            }
        }
        // The owner is activated even when the close was turned into a hide, because hiding does
        // not hand focus back the way closing does.
        base.Owner?.Activate();
    }
    protected override void OnClosed(System.EventArgs e) {
        base.OnClosed(e);
        SaveWindowPlacement();
        base.Owner?.Activate();
    }
    protected bool CanCancel() {
        // Pending, running and waiting for input count as cancellable; failed is handled
        // separately by IsStopped.
        return GetFileTask() != null && Morph.CSContracts.Util.HelperUtil.IsOneOf(GetFileTask().State, new object[] { Morph.DataDrivers.FileManager.FileTaskState.Created, Morph.DataDrivers.FileManager.FileTaskState.Running, Morph.DataDrivers.FileManager.FileTaskState.UserActionRequired });
    }
    protected bool IsStopped() {
        return GetFileTask() != null && GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Error;
    }
    protected virtual void OnStarted() {
    }
    protected virtual void OnFailed(string message) {
    }
    protected virtual void OnStatusMessage(string message) {
    }
    protected virtual void OnWaitingForInput(Morph.DataDrivers.FileManager.FileTask task) {
    }
    protected virtual void ApplyProgress(Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
    }
    /// <summary>
    /// Two property names are handled: the status-message change, which reports either a failure or
    /// a plain status, and the state change, which routes to waiting, failure or closing on
    /// completion. Any other name is ignored.
    /// </summary>
    public virtual void OnTaskPropertyChanged(string propertyName) {
        if (propertyName == ResourceStrings.ResolveString(548519153)) {
            if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Error) {
                OnFailed(GetFileTask().StatusMessage);
                return;
            }
            OnStatusMessage(GetFileTask().StatusMessage);
            return;
        }
        if (propertyName != ResourceStrings.ResolveString(548583994)) {
            return;
        }
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.UserActionRequired) {
            OnWaitingForInput(GetFileTask());
            return;
        }
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Error) {
            OnFailed(GetFileTask().StatusMessage);
            return;
        }
        // Closing on completion goes through OnClosing, where a completed task is neither
        // cancellable nor failed, so the window really closes.
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Completed) {
            base.Close();
        }
    }
    public void ReportProgress(Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
        ApplyProgress(progress);
    }
    /// <summary>
    /// Without a task this does nothing.
    /// </summary>
    public void ReleaseTask() {
        if (GetFileTask() != null) {
            FileOperationService.CancelTask(GetFileTask());
        }
    }
    /// <summary>
    /// Each part of the progress is optional: the count is shown only when both numbers are
    /// present, the title only when non-empty, and the detail is cleared when no byte total is
    /// reported.
    /// </summary>
    protected void ApplyProgress(Views.ProgressPanel panel, Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
        if (progress.CurrentItemNumber.HasValue && progress.TotalItems.HasValue) {
            panel.SetProgress(progress.CurrentItemNumber.Value, progress.TotalItems.Value);
        }
        if (!string.IsNullOrEmpty(progress.CurrentName)) {
            panel.SetTitle(progress.CurrentName);
        }
        if (progress.TotalBytesTransferred.HasValue) {
            panel.SetDetail(Morph.CSContracts.Util.ContractsUtil.FormatSizeInBytes(progress.TotalBytesTransferred.Value));
            return;
        }
        panel.SetDetail(string.Empty);
    }
    /// <summary>
    /// A failed task takes precedence over the cancellable label; in any other state the label is
    /// left as it was.
    /// </summary>
    protected void UpdateButtonLabel(System.Windows.Controls.Button button) {
        if (IsStopped()) {
            button.Content = ResourceStrings.ResolveString(548651664);
            return;
        }
        if (CanCancel()) {
            button.Content = ResourceStrings.ResolveString(548516510);
        }
    }
    protected void CloseWindow() {
        base.Close();
    }
    /// <summary>
    /// The task is tagged before being dismissed so code reading that tag can tell a dismissal made
    /// from this window.
    /// </summary>
    protected void HideAndDismiss() {
        GetFileTask().SetTag<object>(new object(), ResourceStrings.ResolveString(548516832));
        GetFileTask().Dismiss();
        base.Hide();
    }
    protected virtual void RestoreWindowPlacement() {
        Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.FileManagerConfiguration.GetTaskWindowSettings());
    }
    protected virtual void SaveWindowPlacement() {
        Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.FileManagerConfiguration.GetTaskWindowSettings());
    }
}
