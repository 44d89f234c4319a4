using System;
using System.IO;
using System.Windows;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// A download window for selected paths to on downloaded file exists.
    /// </summary>
    internal sealed partial class LocationWindow : ModalWindowBase
    {
        private ILocation requestingSource;
        private string destinationPath = string.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LocationWindow()
        {
            InitializeComponent();
            // The conflict handler is set up for the case where the downloaded item's folder
            // already exists.
            conflictHandler.Setup<OnDownloadedFolderExists>(null);
            statusBox.Configure(null, false);
        }

        /// <summary>
        /// A narrow down location of the source folder of the file.
        /// </summary>
        public ILocation GetLocation()
        {
            return requestingSource;
        }

        public void SetLocation(ILocation b)
        {
            requestingSource = b;
        }

        /// <summary>
        /// The full path proposed for the downloaded item.
        /// </summary>
        public string GetDestinationPath()
        {
            return destinationPath;
        }

        public void SetDestinationPath(string b)
        {
            destinationPath = b;
        }

        /// <summary>
        /// The top panel shows the download target and the bottom panel the requesting source; the
        /// name editor starts from the full destination path.
        /// </summary>
        protected override void CreateChildControls()
        {
            topLocationPanel.SetLocation(Location);

            nameEditor.Configure(ResourceStrings.Get(-1197500939), 7);
            nameEditor.SetText(ResourceStrings.Get(-1197494901), GetDestinationPath());

            bottomLocationPanel.SetLocation(GetLocation());

            SetElementsVisibility();
        }

        protected override void SetElementsVisibility()
        {
            // Source location and conflict choices are editable only before the task starts; once
            // running only the progress grid shows, and once finished only the status box, copy
            // button and close button remain.
            WpfUtil.SetVisibility(!IsRunning() && !IsFinished(),
                bottomLocationPanel,
                contentGrid);

            WpfUtil.SetVisibility(!IsRunning() && !IsFinished(),
                refreshButton);

            WpfUtil.SetVisibility(IsRunning() && !IsFinished(),
                downloadGrid);

            WpfUtil.SetVisibility(IsFinished(),
                statusBox,
                copyButton);

            WpfUtil.SetVisibility(!IsFinished(),
                topLocationPanel,
                nameEditor);

            UpdateCloseButton(openButton);
        }

        protected override void ShowStatus(string text)
        {
            statusBox.Text = text;
            // Visibility is reapplied because a status usually arrives when the task finishes.
            SetElementsVisibility();
        }

        /// <summary>
        /// A proposed name replaces the editor value, keeping the label used at creation.
        /// </summary>
        protected override void ReceiveProposedName(string text)
        {
            nameEditor.SetText(ResourceStrings.Get(-1197494901), text);
        }

        protected override void GenerateKeyCreationInstructions(FileTask task)
        {
            fileTaskPanel.SetTask(task);

            WpfUtil.SetVisibility(fileTaskPanel.HasTask(),
                fileTaskPanel);
        }

        protected override void SetTaskGenerator(IFileTaskProgress progress)
        {
            SetTaskGenerator(progressView, progress);
        }

        private void CreateProcessClicked(object sender, RoutedEventArgs e)
        {
            CreateMoveTask();
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            CancelOrClose();
        }

        private void CopyClicked(object sender, RoutedEventArgs e)
        {
            CopyResult();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ReleaseResources();
        }

        private void OnGenerationCompleted(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false,
                fileTaskPanel);
        }

        /// <summary>
        /// The editor is committed before StartTask so the task uses the name the user typed, and
        /// visibility is updated afterwards so the running layout shows.
        /// </summary>
        private void CreateMoveTask()
        {
            progressView.SetImage(ImageLoader.Get(ResourceStrings.Get(-1197501004)));
            progressView.SetText(GetLocation().DisplayPath);
            nameEditor.Commit();
            StartTask(WindowHelper.GetHandle(this));
            SetElementsVisibility();
        }

        /// <summary>
        /// Invokes a new on downloaded locate folder window.
        /// </summary>
        /// <param name="location">The location the item is downloaded to.</param>
        /// <param name="keyFileName">The downloaded file's name.</param>
        /// <param name="requestingSource">A narrow down location of the source folder of the file.</param>
        /// <param name="owner">The owner window.</param>
        public static void Open(ILocation location, string keyFileName, ILocation requestingSource, Window owner)
        {
            var explorer = new LocationWindow
            {
                Location = location
            };
            explorer.SetLocation(requestingSource);

            // For example a folder displayed as "C:\Data" and file "a.csv" give "C:\Data\a.csv" as
            // the proposed destination.
            var keyName = Path.Combine(location.DisplayPath, keyFileName);
            explorer.SetDestinationPath(keyName);
            explorer.Owner = owner;

            // Show is non-modal, so Open returns at once and the caller does not wait for the
            // result.
            explorer.Show();
        }

        /// <summary>
        /// Invokes a new on downloaded replace dialog window.
        /// </summary>
        /// <param name="key">The item of an undetermined conflict object.</param>
        /// <param name="requestingSource">A narrow down location of the source folder of the file.</param>
        /// <param name="owner">The owner window.</param>
        public static void Open(LocationItem key, ILocation requestingSource, Window owner)
        {
            // A null item opens no window.
            if (key != null)
            {
                Open(key.Location, key.GetRenamePath(), requestingSource, owner);
            }
        }
    }
}
