/*
 * Edits an InputFileDefinition with a mode selector that switches between a single-file path
 * control (index 0) and a folder button (index 1) that stands for all multi-file modes. The
 * definition is held by reference and changed in place by the mode handler and the folder dialog,
 * and UpdateControls copies its current state back into the controls. lastMultiFileMode remembers
 * the last multi-file mode seen, so switching to single file and back restores it rather than
 * falling back to one fixed mode. Changed is raised after mode changes, path edits and an accepted
 * folder dialog, and validation applies only in single-file mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for InputFileEditor.xaml
    /// </summary>
    internal sealed partial class InputFileEditor : UserControl
    {
        #region Fields

        private InputFileDefinition definition;
        private string dialogTitle;
        private EventHandler changed;
        /// <summary>
        /// Starts as Folder, so switching to index 1 before any multi-file definition has been
        /// shown selects Folder mode.
        /// </summary>
        private InputFileDefinitionMode lastMultiFileMode = InputFileDefinitionMode.Folder;

        #endregion

        #region Construction

        public InputFileEditor()
        {
            InitializeComponent();

            FileFilter = "All files (*.*)|*.*";
            SetNewParameterName("Input file");
            this.filePathControl.ShowOpenButton("Select input file", AppActions.GetProgramContext(), null);
            // Filter and parameter name are set first, then a fresh definition is assigned so the
            // controls are filled before the editor is first shown.
            AssignDefinition(new InputFileDefinition());
        }

        #endregion

        #region Public members

        public string DialogTitle
        {
            get { return dialogTitle; }
            set { dialogTitle = value; }
        }

        public string DefaultExtension
        {
            get { return this.filePathControl.DefaultExt; }
            set { this.filePathControl.DefaultExt = value; }
        }

        public string FileFilter
        {
            get { return this.filePathControl.Filter; }
            set { this.filePathControl.Filter = value; }
        }

        public int ContentWidth
        {
            // Subtracts 24 pixels from the given width, so 300 gives a 276-pixel column.
            set { this.columnDefinition.Width = new GridLength(value - 24, GridUnitType.Pixel); }
        }

        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        public void AutoSelectFile()
        {
            if (GetCurrentDefinition().Mode == InputFileDefinitionMode.SingleFile)
                this.filePathControl.SelectFileIfEmpty();
        }

        public bool IsRelativePathValid()
        {
            // In any multi-file mode this returns true without checking the path control.
            return GetCurrentDefinition().Mode != InputFileDefinitionMode.SingleFile || this.filePathControl.ValidateRelativePath();
        }

        public bool IsValid()
        {
            return GetCurrentDefinition().Mode != InputFileDefinitionMode.SingleFile || this.filePathControl.Validate("Input file");
        }

        public InputFileDefinition GetCurrentDefinition()
        {
            return GetDefinition();
        }

        public void AssignDefinition(InputFileDefinition newDefinition)
        {
            // Only reference equality is checked, so assigning the same instance again after
            // changing it elsewhere does not refresh the controls.
            if (GetDefinition() == newDefinition)
                return;

            SetDefinition(newDefinition);
            UpdateControls();
        }

        public string GetNewParameterName()
        {
            return this.filePathControl.NewParameterName;
        }

        public void SetNewParameterName(string name)
        {
            this.filePathControl.NewParameterName = name;
        }

        public string GetFirstFilePath()
        {
            return GetCurrentDefinition().GetFirstFile(AppActions.GetProgramContext());
        }

        public string GetFirstFilePathSafe()
        {
            return GetCurrentDefinition().SafeGetFirstFile(AppActions.GetProgramContext());
        }

        #endregion

        #region Protected members

        protected void OnChanged(EventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same list
            // of subscribers, even if one is removed in between.
            EventHandler handler = changed;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Private helper methods

        private InputFileDefinition GetDefinition()
        {
            return definition;
        }

        private void SetDefinition(InputFileDefinition newDefinition)
        {
            definition = newDefinition;
        }

        private void UpdateControls()
        {
            // Records a multi-file mode before the selector collapses it to index 1, which
            // HandleModeChanged later uses to restore it.
            if (GetDefinition().Mode != InputFileDefinitionMode.SingleFile)
                lastMultiFileMode = GetDefinition().Mode;

            this.modeSelector.SelectedIndex = GetDefinition().Mode == InputFileDefinitionMode.SingleFile ? 0 : 1;
            // The file path is loaded whatever the mode, so it is kept if the user switches back
            // to single file.
            SetFilePath(GetDefinition().FileName);
            UpdateVisibility();
            UpdateStatusText();
        }

        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(this.modeSelector.SelectedIndex == 0, new UIElement[] { this.filePathControl });
            WpfUtil.SetVisibility(this.modeSelector.SelectedIndex == 1, new UIElement[] { this.folderControl });
        }

        private void UpdateStatusText()
        {
            this.statusText.Text = this.modeSelector.SelectedIndex == 0 ? "Single file" : "Multiple files";
        }

        private void SetFilePath(TypifiedPath filePath)
        {
            this.filePathControl.TypifiedPath = filePath;
        }

        #endregion

        #region Event handlers

        private void HandleModeChanged(object sender, EventArgs e)
        {
            // Writes the mode into the shared definition; for example, a definition loaded in a
            // multi-file mode, switched to index 0 and back to 1, gets that multi-file mode again.
            if (this.modeSelector.SelectedIndex == 0)
                GetDefinition().Mode = InputFileDefinitionMode.SingleFile;
            else
                GetDefinition().Mode = lastMultiFileMode;

            UpdateVisibility();
            UpdateStatusText();
            OnChanged(EventArgs.Empty);
        }

        private void HandleFilePathChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void HandleFolderButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an accepted dialog refreshes the controls and raises Changed; a cancelled
                // dialog leaves everything as it was.
                if (InputFileDialog.ShowFileDialog(GetCurrentDefinition(), DialogTitle, (Window)AppActions.GetMainWindow()))
                {
                    // The dialog may have changed the mode of the shared definition, so the
                    // controls are reloaded from it.
                    UpdateControls();
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog are shown to the user instead of escaping the click
                // handler.
                AppActions.ShowError(ex, null);
            }
        }

        #endregion
    }
}
