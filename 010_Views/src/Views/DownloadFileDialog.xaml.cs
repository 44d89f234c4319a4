/*
 * Runs a file download in a dialog that moves through three stages: choosing the target, watching
 * progress, and showing the resulting path with an OK button. The static ShowDialog methods put
 * the source into the inherited Location property and the target and display name into this
 * class's fields. PopulateFields then copies them into the location and name boxes. The Start
 * button hands off to the inherited StartTransfer, and the overridden ReportProgress,
 * ShowTaskProgress, ShowMessage and SetPathText hooks route transfer updates into the progress
 * panel, task panel, name box and path text.
 */
using System.Windows;
using System.Windows.Controls;

using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.DataDrivers.FileManager.Utils;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;


using static Views.ResourceStrings;
namespace Views
{
    /// <summary>
    /// Interaction logic for DownloadFileDialog.xaml
    /// </summary>
    internal sealed partial class DownloadFileDialog : ModalWindowBase
    {
        #region Constructors

        public DownloadFileDialog()
        {
            InitializeComponent();

            // Items are filled from the enum in declaration order, which GetConflictChoice relies
            // on when it casts the selected index back.
            conflictBox.FillWithEnum<OnDownloadedFolderExists>();
            pathTextBlock.Setup();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Target location, kept apart from the inherited Location property, which holds the
        /// source.
        /// </summary>
        private ILocation location;

        #endregion

        #region Methods

        public ILocation GetLocation()
        {
            return location;
        }

        public void SetLocation(ILocation value)
        {
            location = value;
        }

        private string displayPath;

        public string GetDisplayPath()
        {
            return displayPath;
        }

        public void SetDisplayPath(string value)
        {
            displayPath = value;
        }

        #endregion
                
        protected override void PopulateFields()
        {
            sourceLocationBox.SetLocation(Location);
            nameBox.Configure(GetString(-1197500939), 7);
            nameBox.SetMessage(GetString(-1197501777), GetDisplayPath());
            targetLocationBox.SetLocation(GetLocation());
            RefreshVisibility();
        }

        protected override void RefreshVisibility()
        {
            // IsTransferring and IsTransferDone come from the base class. Before a transfer the
            // dialog shows the target and action controls, while one runs it shows the progress
            // grid, and once it is done it shows only the path text and the OK button. The source
            // and name boxes stay visible until the transfer is done.
            WpfUtil.SetVisibility(!IsTransferring() && !IsTransferDone(), targetLocationBox, targetGrid);

            WpfUtil.SetVisibility(!IsTransferring() && !IsTransferDone(), actionPanel);

            WpfUtil.SetVisibility(IsTransferring() && !IsTransferDone(), progressGrid);

            WpfUtil.SetVisibility(IsTransferDone(), pathTextBlock, okButton);

            WpfUtil.SetVisibility(!IsTransferDone(), sourceLocationBox, nameBox);

            UpdateButton(browseButton);
        }

        protected override void SetPathText(string text)
        {
            pathTextBlock.Text = text;
            // Refreshing here lets the visible panels follow whatever transfer state the base
            // reports when the path arrives.
            RefreshVisibility();
        }

        protected override void ShowMessage(string message)
        {
            nameBox.SetMessage(message, string.Empty);
        }

        protected override void ShowTaskProgress(FileTask task)
        {
            taskPanel.SetTask(task);
            WpfUtil.SetVisibility(taskPanel.HasTask(), taskPanel);
        }

        protected override void ReportProgress(IFileTaskProgress progress)
        {
            ReportProgress(progressPanel, progress);
        }

        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            StartDownload();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            BrowseTarget();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }

        private void OnCancelRequested(object sender, System.EventArgs e)
        {
            CancelTransfer();
        }

        private void OnTaskPanelClosed(object sender, System.EventArgs e)
        {
            WpfUtil.SetVisibility(false, taskPanel);
        }

        public OnDownloadedFolderExists GetConflictChoice()
        {
            // The cast relies on the enum order used by FillWithEnum. With nothing selected the
            // index is -1, which becomes an enum value of -1.
            return (OnDownloadedFolderExists)conflictBox.SelectedIndex;
        }

        private void StartDownload()
        {
            // The progress panel is filled before the transfer starts, so it already shows the
            // target path when RefreshVisibility reveals it below.
            progressPanel.SetImage(ImageLoader.Load(GetString(-1197501004)));
            progressPanel.SetText(GetLocation().DisplayPath);
            nameBox.ClearMessage();
            StartTransfer(WindowHelper.GetParentWindow(this));

            RefreshVisibility();
        }

        public static void ShowDialog(ILocation source, string displayPath, ILocation target, Window owner)
        {
            DownloadFileDialog dialog = new DownloadFileDialog()
            {
                Location = source
            };

            dialog.SetLocation(target);
            dialog.SetDisplayPath(displayPath);
            dialog.Owner = owner;
            // Show returns at once without waiting for the window to close, so this method gives
            // the caller no result.
            dialog.Show();
        }

        public static void ShowDialog(LocationItem item, ILocation target, Window owner)
        {
            // A null item opens nothing.
            if (item != null)
                ShowDialog(item.Location, item.GetDisplayName(), target, owner);
        }
    }
}
