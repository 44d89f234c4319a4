/*
 * A WPF dialog that asks for a download folder and name, starts a folder download through
 * FileOperationService, and then switches its panels between prompt, progress and finished states.
 * Open stores the source location, target folder and name before showing the window. On load the
 * panels are filled and OnStarted sets visibility from CanCancel and IsStopped. OK passes the
 * dialog itself to DownloadFolder, and a failure shows its text and reruns OnStarted.
 */
using System;
using System.Windows;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;

namespace Views {
    internal sealed partial class ConflictDialog {
        private ILocation Folder { get; set; }
        private string FileName { get; set; }

        public ConflictDialog() {
            InitializeComponent();
            // Options come from the enum itself, so list positions follow the enum's declared
            // order, which GetSelectedChoice relies on.
            ChoiceList.SetEnumOptionsExcept<OnDownloadedFolderExists>(null);
            StatusText.AddCopyButton(null, false);
        }
        
        public ILocation GetLocation() {
            return Folder;
        }

        public void SetLocation(ILocation location) {
            Folder = location;
        }

        public string GetFolderName() {
            return FileName;
        }

        public void SetFolderName(string databaseFileName) {
            FileName = databaseFileName;
        }

        protected override void RunOnLoaded() {
            // Location is the source set by Open in the initializer; GetLocation returns the
            // separate target folder.
            SourcePanel.ShowLocation(Location);
            NewFolderName.ShowImages(ResourceStrings.ResolveString(548518056), 7);
            NewFolderName.SetTexts(ResourceStrings.ResolveString(548519189), GetFolderName());
            CurrentFolderPath.ShowLocation(GetLocation());
            OnStarted();
        }

        protected override void OnStarted() {
            // Target and prompt show only before a task starts (neither cancelable nor stopped),
            // progress only while cancelable and not stopped, and status with the hide button only
            // once stopped.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), CurrentFolderPath, TargetContainer);
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), PromptLabel);
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), ProgressContainer);
            WpfUtil.SetVisibility(IsStopped(), StatusText, HideButton);
            WpfUtil.SetVisibility(!IsStopped(), SourcePanel, NewFolderName);
            UpdateButtonLabel(CloseButton);
        }

        protected override void OnFailed(string value) {
            StatusText.Text = value;
            OnStarted();
        }

        protected override void OnStatusMessage(string value) {
            NewFolderName.SetTexts(value, string.Empty);
        }

        protected override void OnWaitingForInput(FileTask task) {
            Body.ShowConflict(task);
            // Body stays hidden when the conflict offers no choices.
            WpfUtil.SetVisibility(Body.HasChoices(), Body);
        }

        protected override void ApplyProgress(IFileTaskProgress progress) {
            ApplyProgress(ProgressBar, progress);
        }

        private void OK_OnClick(object sender, RoutedEventArgs e) {
            Okay();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e) {
            CloseWindow();
        }
        
        private void Cancel_OnClick(object sender, RoutedEventArgs e) {
            HideAndDismiss();
        }

        private void Window_Closed(object? sender, EventArgs e) {
            ReleaseTask();
        }
        
        private void Body_OnDismissed(object sender, EventArgs e) {
            WpfUtil.SetVisibility(false, Body);
        }

        public OnDownloadedFolderExists GetSelectedChoice() {
            // The index is cast straight to the enum, so this works only while the list keeps the
            // order set in the constructor.
            return (OnDownloadedFolderExists)ChoiceList.SelectedIndex;
        }

        private void Okay() {
            ProgressBar.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));
            // GetLocation must already be set, which Open does before showing the window.
            ProgressBar.SetLabelText(GetLocation().DisplayPath);
            NewFolderName.ResetPreview();
            // DownloadFolder receives this dialog, so it can read the folder, name and choice
            // through the public getters; OnStarted then moves the panels to the progress state.
            SetFileTask(FileOperationService.DownloadFolder(this));
            OnStarted();
        }
        
        public static void Open(ILocation location, string databaseFileName, ILocation folder, Window owner) {
            var picker = new ConflictDialog { Location = location };
            picker.SetLocation(folder);
            picker.SetFolderName(databaseFileName);
            picker.Owner = owner;
            picker.Show();
        }
        
        public static void Open(LocationItem? error, ILocation folder, Window owner) {
            // A null item opens no dialog.
            if (error == null) {
                return;
            }

            Open(error.Location, error.GetCaption(), folder, owner);
        }
    }
}
