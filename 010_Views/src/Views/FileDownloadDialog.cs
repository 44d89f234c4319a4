/*
 * Runs a window that downloads one or more named items from a location into a local folder and
 * shows the download's progress. The static Show methods build the dialog, give it the location
 * and item names, and open it without blocking the owner. On load, the dialog fills in the header
 * and a default destination. The Download button checks the destination, remembers it as the
 * working directory, and starts the download through FileOperationService, passing the dialog
 * itself. The base-class callbacks then feed status, conflicts, failures and progress back into
 * the panels, and OnStarted re-derives which panels show.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using static Morph.Global;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class FileDownloadDialog : FileTaskWindowBase
    {
        /// <summary>
        /// Names of the items to download; it starts empty and is replaced as a whole by
        /// SetFilePaths.
        /// </summary>
        List<string> _filePaths = new();

        public FileDownloadDialog()
        {
            InitializeComponent();
            Destination.RefreshTemplateVisibility();
            ConflictOptions.SetEnumOptionsExcept<OnDownloadedFileExists>(null);
            MessageText.AddCopyButton(null, false);
        }

        public List<string> GetFilePaths()
        {
            return _filePaths;
        }

        public void SetFilePaths(List<string> value)
        {
            _filePaths = value;
        }

        protected override void RunOnLoaded()
        {
            LocationBar.ShowLocation(Location);
            OutputLog.ShowImages(ResourceStrings.ResolveString(548518056), 7);

            // With two or more paths the header shows a count, for example 3 paths gives
            // "Downloading files " plus QuantityString(3, "file"). Otherwise it shows the single
            // path, so at least one path must be set before load.
            if (GetFilePaths().Count > 1)
            {
                OutputLog.SetTexts(Localizer.Localize("Downloading files ") + ContractsUtil.QuantityString(GetFilePaths().Count, Localizer.Localize("file")), string.Empty);
            }
            else
            {
                OutputLog.SetTexts(Localizer.Localize("Downloading file"), GetFilePaths()[0]);
            }

            // A null or empty stored working directory falls back to the user's Documents folder.
            SetDestination(string.IsNullOrEmpty(Configuration.WorkingDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : Configuration.WorkingDirectory);
            // Called once before any task exists so the panels start in their idle layout.
            OnStarted();
        }

        /// <summary>
        /// Shows or hides panels from CanCancel and IsStopped. When neither holds, the option
        /// panels show; when only CanCancel holds, the action grid shows; when stopped, the message
        /// and cancel button show and the location bar and log hide.
        /// </summary>
        protected override void OnStarted()
        {
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), RootGrid);
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), DetailsInfo);

            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), ActionGrid);

            WpfUtil.SetVisibility(IsStopped(), MessageText, CancelButton);
            WpfUtil.SetVisibility(!IsStopped(), LocationBar, OutputLog);
            UpdateButtonLabel(SkipButton);
        }

        /// <summary>
        /// The error text is set first, so that the stopped layout from OnStarted shows it.
        /// </summary>
        protected override void OnFailed(string error)
        {
            MessageText.Text = error;
            OnStarted();
        }

        protected override void OnStatusMessage(string info)
        {
            OutputLog.SetTexts(info, string.Empty);
        }

        protected override void OnWaitingForInput(FileTask task)
        {
            TaskView.ShowConflict(task);
            // The conflict view stays hidden when the conflict offers no choices.
            WpfUtil.SetVisibility(TaskView.HasChoices(), TaskView);
        }

        protected override void ApplyProgress(IFileTaskProgress info)
        {
            ApplyProgress(TaskRunner, info);
        }

        bool ValidateOptions()
        {
            if (!Destination.ValidatePath(true, null))
            {
                return false;
            }

            return true;
        }

        private void _browseButton_Click(object sender, RoutedEventArgs e)
        {
            Destination.Browse();
        }

        private void _downloadButton_Click(object sender, RoutedEventArgs e)
        {
            Download();
        }

        private void _skipButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }

        private void _fileProgress_ProcessEnded(object sender, EventArgs e)
        {
            ReleaseTask();
        }

        private void _fileProgress_NotDoneForDetails(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, TaskView);
        }

        public string GetDestination()
        {
            return Destination.GetPathText();
        }

        public void SetDestination(string local)
        {
            Destination.SetPathText(local);
        }

        public OnDownloadedFileExists GetConflictOption()
        {
            // The index is cast straight to the enum, so the option order built in the constructor
            // must match the enum's numeric values.
            return (OnDownloadedFileExists)ConflictOptions.SelectedIndex;
        }

        private void Download()
        {
            if (!ValidateOptions())
            {
                return;
            }
            TaskRunner.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));
            TaskRunner.SetLabelText(GetDestination());

            OutputLog.ResetPreview();
            // Stored before the task starts, so the next dialog's load step opens on this folder.
            Configuration.WorkingDirectory = GetDestination();

            // The dialog hands itself to the service and keeps the returned task; OnStarted then
            // switches to the running layout.
            SetFileTask(FileOperationService.StartDownloadFiles(this));
            OnStarted();
        }

        public static void Show(ILocation loc, List<string> ids, Window owner)
        {
            var download = new FileDownloadDialog()
            {
                Location = loc
            };
            download.SetFilePaths(ids);
            download.Owner = owner;
            download.Show();
        }

        /// <summary>
        /// A null item opens nothing.
        /// </summary>
        public static void Show(LocationItem item, Window owner)
        {
            if (item != null)
            {
                Show(item.Location, item.GetItemNames(), owner);
            }
        }
    }
}
