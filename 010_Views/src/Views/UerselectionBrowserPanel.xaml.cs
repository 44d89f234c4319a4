/*
 * Shows a window that deletes a folder at a given location and reports progress.
 * ShowLocationDialog creates the window with a location and path and shows it modelessly. On load,
 * the window displays the location and path and calls OnStarted, which sets which controls are
 * visible from deleteStarted, CanCancel and IsStopped. The delete button hands the task from
 * FileOperationService.DeleteFolder to the base class, and status and failure callbacks update the
 * texts and refresh visibility.
 */
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;

namespace Views
{
    internal sealed partial class DeleteFolderWindow : FileTaskWindowBase
    {
        private string currentPath = String.Empty;
        private bool deleteStarted;

        public DeleteFolderWindow()
        {
            InitializeComponent();

            PathTextBox.AddCopyButton(null, false);
        }

        public string GetCurrentPath()
        {
            return currentPath;
        }

        public void SetCurrentPath(string path)
        {
            currentPath = path;
        }

        protected override void RunOnLoaded()
        {
            LocationView.ShowLocation(Location);
            PathInput.SetPreviewImage(ResourceStrings.ResolveString(548518668));
            PathInput.SetTexts(ResourceStrings.ResolveString(548519577), GetCurrentPath());

            OnStarted();
        }

        protected override void OnStarted()
        {
            // The delete button shows only before a delete starts, while no cancelable task runs
            // and nothing has stopped; the warning shows while a cancelable task is running.
            WpfUtil.SetVisibility(!deleteStarted && !CanCancel() && !IsStopped(), DeleteButton);
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), WarningPanel);

            WpfUtil.SetVisibility(!IsStopped(), LocationView, PathInput);
            // Once stopped, the location view and path input are hidden and the text box and
            // secondary button are shown instead.
            WpfUtil.SetVisibility(IsStopped(), PathTextBox, SecondaryButton);

            UpdateButtonLabel(ActionButton);
        }

        protected override void OnFailed(string message)
        {
            PathTextBox.Text = message;
            // Re-running OnStarted updates visibility, so the failure message in the text box
            // appears once the task is stopped.
            OnStarted();
        }

        protected override void OnStatusMessage(string status)
        {
            PathInput.SetTexts(status, string.Empty);
        }

        #region Window functions
        private void StartDelete()
        {
            PathInput.SetTexts(ResourceStrings.ResolveString(548518321), GetCurrentPath());
            // The flag is set before the task is created, so every later OnStarted keeps the
            // delete button hidden, even after the task stops.
            deleteStarted = true;
            SetFileTask(FileOperationService.DeleteFolder(this));
            OnStarted();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            StartDelete();
        }

        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }
        #endregion

        #region Public API
        public static void ShowLocationDialog(ILocation location, string path, Window owner)
        {
            var dialog = new DeleteFolderWindow { Location = location };

            dialog.SetCurrentPath(path);
            dialog.Owner = owner;

            dialog.Show();
        }

        public static void ShowLocationDialog(LocationItem item, Window owner)
        {
            // A null item is ignored; otherwise the item's caption is used as the displayed path.
            if (item != null)
                ShowLocationDialog(item.Location, item.GetCaption(), owner);
        }
        #endregion
    }
}
