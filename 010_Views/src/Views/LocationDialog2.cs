/*
 * A window built on FileTaskWindowBase that uploads a file to a chosen location. The static Show
 * overloads create it, set the location and owner, and show it without waiting. On load it fills
 * the preview and location controls, then OnStarted sets which panels are visible from the base
 * class's CanCancel and IsStopped. The upload button starts a task from
 * FileOperationService.UploadFile, which is given this dialog. The base class's failure, status,
 * conflict and progress callbacks update the controls, and some of them re-run OnStarted to
 * refresh the layout.
 */
namespace Views {
    using System;
    using System.Windows;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.FileManager;
    using Morph.DataDrivers.FileManager.Conflicts;
    using Morph.DataDrivers.FileManager.Locations;
    using Morph.DataDrivers.FileManager.Progress;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    
    
    internal sealed partial class LocationDialog2 : FileTaskWindowBase {
        
        /// <summary>
        /// StartUpload reads the location's type and path, so it must be set before an upload
        /// starts.
        /// </summary>
        private Morph.DataDrivers.FileManager.Locations.ILocation _location;
        
        public LocationDialog2() {
            this.InitializeComponent();
            // Merge was left out of the conflict choices offered for uploads; this version's
            // choices hold no merge, so none is left out.
            this.conflictOptions.SetEnumOptionsExcept<OnUploadedFileExists>(null);
            // Gives the status text a copy button with the default margin.
            this.statusText.AddCopyButton(default(Thickness?), false);
        }
        
        public ILocation GetLocation() {
            return this._location;
        }
        
        public void SetLocation(ILocation location) {
            this._location = location;
        }
        
        protected override void RunOnLoaded() {
            // Display texts and images come from numbered resource strings.
            this.fileNameBox.SetPreviewImage(ResourceStrings.ResolveString(548518056));
            this.fileNameBox.SetTexts(ResourceStrings.ResolveString(548516189), string.Empty);
            this.fileNameInput.ShowImages(ResourceStrings.ResolveString(548518056), 7);
            this.locationPicker.ShowLocation(this.GetLocation());
            // The layout is set once here, before any task exists.
            this.OnStarted();
        }
        
        protected override void OnStarted() {
            // Error panel and root grid show while neither cancellable nor stopped, the secondary
            // grid while cancellable and not stopped, and the status text and cancel button once
            // stopped.
            WpfUtil.SetVisibility(!this.CanCancel() && !this.IsStopped(), this.errorPanel, this.rootGrid);
            WpfUtil.SetVisibility(this.CanCancel() && !this.IsStopped(), this.secondaryGrid);
            WpfUtil.SetVisibility(this.IsStopped(), this.statusText, this.cancelButton);
            this.UpdateButtonLabel(this.okButton);
        }
        
        protected override void OnFailed(string message) {
            // The message is written before the layout refresh, so the status text shown in the
            // stopped state already holds it.
            this.statusText.Text = message;
            this.OnStarted();
        }
        
        protected override void OnStatusMessage(string name) {
            this.fileNameInput.SetTexts(name, string.Empty);
        }
        
        protected override void OnWaitingForInput(FileTask task) {
            this.taskProgress.ShowConflict(task);
            // The conflict pane stays hidden when the conflict offers no choices.
            WpfUtil.SetVisibility(this.taskProgress.HasChoices(), this.taskProgress);
        }
        
        protected override void ApplyProgress(IFileTaskProgress progress) {
            this.ApplyProgress(this.locationInfo, progress);
        }
        
        private void HandlePathChanged(object sender, EventArgs e) {
            this.UpdateFileName(this.fileNameBox);
        }
        
        private void HandleUploadRequested(object sender, RoutedEventArgs e) {
            this.StartUpload();
        }
        
        private void HandleOkClick(object sender, RoutedEventArgs e) {
            this.CloseWindow();
        }
        
        private void HandleCancelClick(object sender, RoutedEventArgs e) {
            this.HideAndDismiss();
        }
        
        private void HandleConflictResolved(object sender, EventArgs e) {
            // Resolving a conflict releases the waiting task; dismissing it only hides the pane.
            this.ReleaseTask();
        }
        
        private void HandleConflictDismissed(object sender, EventArgs e) {
            WpfUtil.SetVisibility(false, this.taskProgress);
        }
        
        public string GetPath() {
            return this.pathBox.Text.Trim();
        }
        
        public void SetPath(string path) {
            this.pathBox.Text = path;
        }
        
        public OnUploadedFileExists GetConflictOption() {
            return this.conflictOptions.GetSelectedEnum<OnUploadedFileExists>();
        }
        
        private void UpdateFileName(PreviewHeader preview) {
            // When the helper yields null or empty, both preview texts are cleared rather than
            // left stale.
            string fileName = FileSystemUtil.SafeGetFileName(this.GetPath());
            if (!string.IsNullOrEmpty(fileName)) {
                preview.SetTexts(ResourceStrings.ResolveString(548516171), fileName);
                return;
            }
            preview.SetTexts(string.Empty, string.Empty);
        }
        
        private void StartUpload() {
            // The preview and location display are filled before the task is created, and
            // OnStarted runs after so the layout reflects a running task.
            string directory = FileSystemUtil.SafeGetDirectoryPath(this.GetPath());
            this.directoryPicker.ShowPlaceholder(directory);
            this.locationInfo.SetThumbnail(ActionIcons.GetLocationIcon(this.GetLocation().LocationType));
            this.locationInfo.SetLabelText(this.GetLocation().DisplayPath);
            this.UpdateFileName(this.fileNameInput);
            this.fileNameInput.ResetPreview();
            this.SetFileTask(FileOperationService.UploadFile(this));
            this.OnStarted();
        }
        
        public static void Show(ILocation location, Window owner) {
            LocationDialog2 dialog = new LocationDialog2();
            dialog.SetLocation(location);
            dialog.Owner = owner;
            // Show returns at once, because the window is not modal.
            dialog.Show();
        }
        
        public static void Show(LocationItem item, Window owner) {
            // A null item is ignored and no dialog opens.
            if (item != null) {
                Show(item.Location, owner);
            }
        }
    }
}
