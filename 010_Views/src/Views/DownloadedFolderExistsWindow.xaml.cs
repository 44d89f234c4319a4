/*
 * Drives a folder transfer dialog around a file task from its base class. A static
 * ShowDownloadDialog builds it with a source Location, a default target location and a destination
 * path, then shows it non-modally. On load and after each state change, OnStarted sets which parts
 * are visible from CanCancel and IsStopped. The start button hands the dialog to
 * FileOperationService.UploadFolder, and the base calls back with progress, status text, conflicts
 * and failures. Unloading the window releases the task.
 */
namespace Views
{
    using System;
    using System.IO;
    using System.Windows;
    using Morph.DataDrivers.FileManager;
    using Morph.DataDrivers.FileManager.Conflicts;
    using Morph.DataDrivers.FileManager.Locations;
    using Morph.DataDrivers.FileManager.Progress;
    using Morph.Wpf.Common.Utils;

    internal sealed partial class DownloadFolderDialog : FileTaskWindowBase
    {
        #region Instance Variables
        /// <summary>
        /// Target location, kept apart from the base Location property: TargetLocationPicker and
        /// the progress label show this one, SourceLocationView shows the other.
        /// </summary>
        private ILocation location;
        /// <summary>
        /// Empty until SetDestinationPath runs, so the path box starts blank unless a path is set
        /// before loading.
        /// </summary>
        private string folderPath = string.Empty;
        #endregion

        #region Constructors
        public DownloadFolderDialog()
        {
            InitializeComponent();
            this.ConflictOptions.SetEnumOptionsExcept<OnDownloadedFolderExists>(null);
            this.PlanTextBlock.AddCopyButton(null, false);
        }
        #endregion

        #region Public Methods
        public ILocation GetLocation()
        {
            return this.location;
        }

        public void SetLocation(ILocation value)
        {
            this.location = value;
        }

        /// <summary>
        /// The choice offered under the folder-exists options; the upload reads it as its own
        /// (the two enums hold the same choices under the same descriptions).
        /// </summary>
        public OnUploadedFolderExists GetConflictOption()
        {
            return this.ConflictOptions.GetSelectedEnum<OnUploadedFolderExists>();
        }

        public string GetDestinationPath()
        {
            return this.folderPath;
        }

        public void SetDestinationPath(string value)
        {
            this.folderPath = value;
        }
        #endregion

        #region Protected Methods
        protected override void RunOnLoaded()
        {
            this.SourceLocationView.ShowLocation(this.Location);
            this.PathInput.ShowImages(ResourceStrings.ResolveString(548518056), 7);
            this.PathInput.SetTexts(ResourceStrings.ResolveString(548515846), this.GetDestinationPath());
            this.TargetLocationPicker.ShowLocation(this.GetLocation());
            this.OnStarted();
        }

        protected override void OnStarted()
        {
            // With neither flag set, the target picker and status view show. With CanCancel but
            // not stopped, the conflict options show beside the source view and path box. Once
            // stopped, only the plan text and secondary button remain.
            WpfUtil.SetVisibility((!this.CanCancel()) && (!this.IsStopped()), this.TargetLocationPicker, this.TargetGrid);

            WpfUtil.SetVisibility((!this.CanCancel()) && (!this.IsStopped()), this.StatusView);

            WpfUtil.SetVisibility(this.CanCancel() && (!this.IsStopped()), this.ConflictGrid);

            WpfUtil.SetVisibility(this.IsStopped(), this.PlanTextBlock, this.SecondaryButton);

            WpfUtil.SetVisibility(!this.IsStopped(), this.SourceLocationView, this.PathInput);

            this.UpdateButtonLabel(this.CloseButton);
        }

        protected override void OnFailed(string title)
        {
            // OnStarted is rerun to refresh visibility; the text is seen only if IsStopped is then
            // true.
            this.PlanTextBlock.Text = title;

            this.OnStarted();
        }

        protected override void OnStatusMessage(string message)
        {
            // Status text replaces the path box's first text and clears the second, overwriting
            // the destination path shown there.
            this.PathInput.SetTexts(message, string.Empty);
        }

        protected override void OnWaitingForInput(FileTask fileTask)
        {
            this.PlanLocationControl.ShowConflict(fileTask);

            // The conflict panel appears only if it has choices to offer; OnConflictChoiceClosed
            // hides it again.
            WpfUtil.SetVisibility(this.PlanLocationControl.HasChoices(), this.PlanLocationControl);
        }

        protected override void ApplyProgress(IFileTaskProgress progress)
        {
            this.ApplyProgress(this.ProgressControl, progress);
        }
        #endregion

        #region Event Handling - Clicked
        private void CloseButtonOnClicked(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }

        private void SecondaryButtonOnClicked(object sender, RoutedEventArgs e)
        {
            this.HideAndDismiss();
        }

        private void StartButtonOnClicked(object sender, RoutedEventArgs e)
        {
            this.StartDownload();
        }
        #endregion

        #region Event Handling - Window Events
        private void OnUnloaded(object sender, EventArgs e)
        {
            this.ReleaseTask();
        }

        private void OnConflictChoiceClosed(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, this.PlanLocationControl);
        }
        #endregion

        #region Private Methods
        private void StartDownload()
        {
            this.ProgressControl.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));

            this.ProgressControl.SetLabelText(this.GetLocation().DisplayPath);

            this.PathInput.ResetPreview();

            // The dialog itself is passed to the service, and the returned task is stored through
            // SetFileTask before visibility is refreshed.
            this.SetFileTask(FileOperationService.UploadFolder(this));

            this.OnStarted();
        }
        #endregion

        #region Function - Static Show
        public static void ShowDownloadDialog(ILocation location, string name, ILocation defaultLocation, Window owner)
        {
            var window = new DownloadFolderDialog()
            {
                Location = location
            };

            window.SetLocation(defaultLocation);

            // For example, DisplayPath "D:\Exports" and name "Report" give "D:\Exports\Report". A
            // null location throws here, and Path.Combine throws on a null name.
            window.SetDestinationPath(Path.Combine(location.DisplayPath, name));

            window.Owner = owner;

            // Show returns at once, so the dialog runs alongside its owner.
            window.Show();
        }

        public static void ShowDownloadDialog(LocationItem result, ILocation defaultLocation, Window owner)
        {
            // A null result is ignored and no dialog opens.
            if (result is not null)
            {
                ShowDownloadDialog(result.Location, result.GetCaption(), defaultLocation, owner);
            }
        }
        #endregion
    }
}
