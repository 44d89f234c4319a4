/*
 * Extracts a zip file: collects a source path and a file-exists choice, then starts an unzip task
 * through FileOperationService. When the task waits for input, its conflict is shown for the user
 * to resolve. Visibility follows the same input, running and stopped states as the other file task
 * dialogs, recomputed in OnStarted. The target path is not typed in by the user; Open sets it from
 * the selected name.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class UnzipFileDialog : FileTaskWindowBase
    {
        /// <summary>
        /// Stays empty unless SetTargetPath is called, which Open does before Show.
        /// </summary>
        private string _targetPath = string.Empty;

        public UnzipFileDialog()
        {
            InitializeComponent();
            ResultTile.AddCopyButton(null, false);
            // GetExistsOption casts SelectedIndex straight back to the enum, so the list order
            // must match the enum's numeric values.
            ExistsOptions.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }

        protected override void RunOnLoaded()
        {
            LocationView.ShowLocation(Location);

            OnStarted();
        }

        protected override void OnStarted()
        {
            WpfUtil.SetVisibility(!IsStopped(), LocationView);

            // Input state: source path entry and OK are shown while no task runs.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), OkButton,
                MessageText, SourcePathBox);
            // Running state: the progress grid replaces the input.
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(),
                ProgressGrid);
            // Stopped state: the result and close controls remain.
            WpfUtil.SetVisibility(IsStopped(), ResultTile, CloseButton);


            UpdateButtonLabel(HomeButton);
        }

        protected override void OnFailed(string text)
        {
            ResultTile.Text = text;

            OnStarted();
        }

        protected override void OnStatusMessage(string text)
        {
            StatusView.SetTexts(text, string.Empty);
        }

        protected override void OnWaitingForInput(FileTask text)
        {
            ConflictDialog.ShowConflict(text);

            // The conflict panel is shown only when the conflict offers choices; otherwise it
            // stays hidden.
            WpfUtil.SetVisibility(ConflictDialog.HasChoices(),
                ConflictDialog);
        }

        private bool ValidateInputs()
        {
            if (!SourcePathBox.ValidatePath(true, null))
            {
                return false;
            }
            return true;
        }

        private void StartUnzip()
        {
            // Invalid input returns before any status text or task is set.
            if (!ValidateInputs())
            {
                return;
            }
            // The status shows the target path, not the source path.
            StatusView.SetTexts(ResourceStrings.ResolveString(548518194), GetTargetPath());
            SetFileTask(FileOperationService.UnzipFile(this));

            OnStarted();
        }


        #region Event Handlers

        /// <summary>
        ///     Clicking the OK button
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            StartUnzip();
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

        private void OnConflictClosed(object sender, System.EventArgs e)
        {
            // Closing only hides the panel; the next waiting task fills and shows it again.
            WpfUtil.SetVisibility(false, ConflictDialog);
        }
        #endregion Event Handlers

        #region Properties

        public string GetSourcePath()
        {
            return SourcePathBox.GetPathText();
        }

        public void SetSourcePath(string path)
        {
            SourcePathBox.SetPathText(path);
        }

        public FileExistsOptionWithRename GetExistsOption()
        {
            // With no selection SelectedIndex is -1, and the cast yields -1, which is not a named
            // member.
            return (FileExistsOptionWithRename)ExistsOptions.SelectedIndex;
        }

        public string GetTargetPath()
        {
            return _targetPath;
        }

        public void SetTargetPath(string text)
        {
            _targetPath = text;
        }
        #endregion

        #region Functions
        public static void Open(ILocation loc, string root,
            Window owner)
        {
            var lcuc = new UnzipFileDialog();
            // The target path is taken from the root argument, which the LocationItem overload
            // supplies as the first selected name.
            lcuc.SetTargetPath(root);
            lcuc.Location = loc;
            lcuc.Owner = owner;
            lcuc.Show();
        }

        public static void Open(
            LocationItem tuc,
            Window owner)
        {
            // A null item or an item with nothing selected opens no dialog.
            if (tuc?.GetSelectedItem() != null)
            {
                Open(tuc.Location, tuc.GetFirstSelectedName(),
                    owner);
            }
        }

        #endregion
    }
}
