/*
 * Runs a non-modal window that uploads a set of files from a source location to a destination
 * location through the file tasks of FileTaskWindowBase. OpenWindow builds the window: the source
 * goes into the base Location property, and the destination goes into the private location field
 * along with the file paths and names. ApplyLocationState fills the displays from these values,
 * and the primary button then starts the upload through DoUploadFile. UpdateVisibility switches
 * the controls between an editing state, a progress state and an error state, based on
 * FileOpReqsStatus and HasError. Closing the window cancels any tasks still running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;

namespace AnalysisPanel
{
    internal sealed partial class LocationWindow : FileTaskWindowBase
    {
        /// <summary>
        /// Destination of the upload, kept apart from the base Location property, which holds the
        /// source; DoUploadFile reads it for the progress panel's icon and title.
        /// </summary>
        private ILocation location;
        /// <summary>
        /// OpenWindow fills this with the full file paths from UploadSelection.GetFilePaths,
        /// despite the field's name.
        /// </summary>
        private List<string> pagePaths = new List<string>();
        private List<string> fileNames = new List<string>();

        public LocationWindow()
        {
            InitializeComponent();
            // By default, a file that already exists at the destination is overwritten only when
            // the source is newer.
            this.conflictSelector.SetConditions(OnUploadedFileExists.OverwriteIfSourceIsNewer);
            this.pathTextBox.Close(null, false);
        }

        public ILocation GetLocation()
        {
            return this.location;
        }

        public void SetLocation(ILocation location)
        {
            this.location = location;
        }

        public List<string> GetPagePaths()
        {
            return this.pagePaths;
        }

        public void SetPagePaths(List<string> pagePaths)
        {
            this.pagePaths = pagePaths;
        }

        public List<string> GetFileNames()
        {
            return this.fileNames;
        }

        public void SetFileNames(List<string> fileNames)
        {
            this.fileNames = fileNames;
        }

        protected override void ApplyLocationState()
        {
            this.locationDisplay.SetLocation(this.Location);

            this.statusPanel.SetPrompt(ResourceStrings.Get(-472327092), 7);

            // With several files the title shows only the count from QuantityString and leaves the
            // text empty. With one file that name is prefilled for renaming; this branch reads
            // index 0, so at least one name is expected here.
            if (this.GetFileNames().Count > 1)
            {
                this.statusPanel.SetTitleAndText("Change name of " + ContractsUtil.QuantityString(this.GetFileNames().Count, "file"), string.Empty);
            }
            else
            {
                this.statusPanel.SetTitleAndText("Change uploaded file's name (optional)", this.GetFileNames()[0]);
            }

            this.currentLocationDisplay.SetLocation(this.GetLocation());

            this.UpdateVisibility();
        }

        /// <summary>
        /// There are three layouts: idle (no operation running and no error) shows the location and
        /// input controls, running shows the progress panel, and error shows the error text box and
        /// secondary button. The source display and status panel stay visible whenever there is no
        /// error.
        /// </summary>
        protected override void UpdateVisibility()
        {
            WpfUtil.SetVisibility(!FileOpReqsStatus() && !HasError(), new UIElement[] { this.currentLocationDisplay, this.contentGrid });
            WpfUtil.SetVisibility(!FileOpReqsStatus() && !HasError(), new UIElement[] { this.iconButton });
            WpfUtil.SetVisibility(FileOpReqsStatus() && !HasError(), new UIElement[] { this.progressPanel });
            WpfUtil.SetVisibility(HasError(), new UIElement[] { this.pathTextBox, this.SecondaryButton });
            WpfUtil.SetVisibility(!HasError(), new UIElement[] { this.locationDisplay, this.statusPanel });

            this.SetUploadButtonStatus(this.PrimaryButton);
        }

        protected override void SetStatusText(string err)
        {
            // The error text is held in pathTextBox, which becomes visible only in the error
            // layout that the following UpdateVisibility call applies.
            this.pathTextBox.Text = err;
            this.UpdateVisibility();
        }

        protected override void ShowMessage(string message)
        {
            this.statusPanel.SetTitleAndText(message, string.Empty);
        }

        protected override void OnFileTaskAdded(FileTask task)
        {
            this.fileTaskPanel.AddTask(task);
            // The task panel is hidden after the first render and reappears only once it holds at
            // least one task.
            WpfUtil.SetVisibility(this.fileTaskPanel.HasTasks(), new UIElement[] { this.fileTaskPanel });
        }

        protected override void UpdateProgress(IFileTaskProgress progress)
        {
            this.UpdateProgress(this.progressPanel, progress);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading only refreshes the controls; the upload waits for the primary button.
            this.UpdateVisibility();
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            // Only in the idle layout does the primary button start an upload; while running or
            // after an error, the base class's ExecutePrimaryAction decides what it does.
            if (!this.FileOpReqsStatus() && !this.HasError())
            {
                this.DoUploadFile();
                return;
            }

            this.ExecutePrimaryAction();
        }

        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.ExecuteSecondaryAction();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window cancels outstanding file tasks through the base class.
            this.CancelTasks();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, new UIElement[] { this.fileTaskPanel });
        }

        private void DoUploadFile()
        {
            this.progressPanel.SetIcon(this.GetLocation().LocationType.ToImageLocation());
            this.progressPanel.SetTitle(this.GetLocation().DisplayPath);

            this.statusPanel.Commit();

            this.AddFullTasks(WindowHelper.GetParentWindow(this));

            // Visibility is refreshed after the tasks are added, so the layout follows whatever
            // FileOpReqsStatus now reports.
            this.UpdateVisibility();
        }

        public static void OpenWindow(ILocation location, List<string> pagePaths, List<string> fileNames, ILocation destination, Window owner)
        {
            // The source goes to Location and the destination to SetLocation; swapping them would
            // swap what the two displays and the progress panel show.
            var window = new LocationWindow { Location = location };
            window.SetPagePaths(pagePaths);
            window.SetFileNames(fileNames);
            window.SetLocation(destination);
            window.Owner = owner;
            window.Show();
        }

        public static void OpenWindow(UploadSelection selection, ILocation destination, Window owner)
        {
            // A null selection opens no window.
            if (selection != null)
            {
                OpenWindow(selection.Location, selection.GetFilePaths(), selection.GetFileNames(), destination, owner);
            }
        }
    }
}
