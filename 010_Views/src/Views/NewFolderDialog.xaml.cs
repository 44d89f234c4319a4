/*
 * Collects a folder name for a given location and starts a folder-creation task through
 * FileOperationService. OnStarted is the one place that rebuilds control visibility from CanCancel
 * and IsStopped, and it runs after load, after the task starts and after a failure. Open sets
 * Location and Owner before Show, so RunOnLoaded can display the location.
 */
using System.Windows;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class NewFolderDialog : FileTaskWindowBase
    {
        public NewFolderDialog()
        {
            InitializeComponent();
            ResultTile.AddCopyButton(null, false);
        }

        protected override void RunOnLoaded()
        {
            LocationView.ShowLocation(Location);

            OnStarted();
        }

        protected override void OnStarted()
        {

            WpfUtil.SetVisibility(!IsStopped(), LocationView);

            // Input state: no task can be cancelled yet and nothing has stopped, so the name entry
            // and OK are shown.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), OkButton,
                PromptText, FolderNameBox);
            // Running state: the task can be cancelled but has not stopped, so progress status and
            // extra options replace the input.
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), ExtraOptions, StatusView);
            // Stopped state: only the result and cancel controls remain.
            WpfUtil.SetVisibility(IsStopped(), ResultTile, CancelButton);

            UpdateButtonLabel(PrimaryButton);
        }

        protected override void OnFailed(string text)
        {
            // The text is set before OnStarted so that the stopped layout already shows the
            // failure message.
            ResultTile.Text = text;

            OnStarted();
        }

        protected override void OnStatusMessage(string text)
        {
            StatusView.SetTexts(text, string.Empty);
        }

        private bool ValidateInputs()
        {
            // On a failed check the method returns before any task starts, and the dialog stays in
            // the input state.
            if (!FolderNameBox.ValidateInput(ResourceStrings.ResolveString(548519772), false, null, false))
            {
                return false;
            }
            return true;
        }

        #region Event Handlers

        /// <summary>
        ///     Clicking the OK button
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (!ValidateInputs())
            {
                return;
            }
            StatusView.SetTexts(ResourceStrings.ResolveString(548519754), GetFolderName());
            // The dialog itself is handed to the service. OnStarted comes after SetFileTask so
            // that visibility reflects the new task.
            SetFileTask(FileOperationService.CreateFolder(this));

            OnStarted();
        }

        /// <summary>
        ///     Clicking the cancel button
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }

        /// <summary>
        ///     Clicking the home button
        /// </summary>
        private void OnHomeClick(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        #endregion Event Handlers

        #region Properties
        public string GetFolderName()
        {
            // Surrounding whitespace is trimmed, so "  docs " becomes "docs".
            return FolderNameBox.Text.Trim();
        }

        public void SetFolderName(string text)
        {
            FolderNameBox.Text = text;
        }

        #endregion

        #region Functions
        public static void Open(ILocation loc, Window owner)
        {
            var sl = new NewFolderDialog();
            sl.Location = loc;
            sl.Owner = owner;

            sl.Show();
        }

        public static void Open(LocationItem locationItem, Window owner)
        {
            // A null item opens nothing.
            if (locationItem != null)
            {
                Open(locationItem.Location, owner);
            }
        }

        #endregion
    }
}
