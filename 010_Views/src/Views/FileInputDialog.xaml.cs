/*
 * Edits an InputFileDefinition in a dialog with two modes: Include, shown by FilePanelView, and
 * Easy, shown by FolderPanelView, chosen by ModeSelector index 0 or any other index. On load, the
 * definition's folder path is copied into PathControl and both panels, a blank file-system path is
 * filled in, and the folder is previewed. Changing the path clears the definition's file names.
 * Apply writes the path, the include-paths flag and the mode back before the active panel
 * validates or applies its part. ShowEditor runs the dialog modally and restores the cleared file
 * names when the user does not accept.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileInputDialog.xaml
    /// </summary>
    internal sealed partial class FileInputDialog : DialogWindow
    {
        /// <summary>
        /// Set before the dialog is shown; OnLoaded and DoSave read and change this object in
        /// place.
        /// </summary>
        private InputFileDefinition inputFileDefinition;
        /// <summary>
        /// Returned by GetInitialPath. It is set from ShowEditor's helpText and handed to
        /// FolderPanelView.SetExtensionFilter on load.
        /// </summary>
        private string helpText;
        /// <summary>
        /// Stays null until the first path change; ShowEditor reads it to restore FileNames when
        /// the dialog is not accepted.
        /// </summary>
        private List<string> fileNamesBeforePathChange;

        public FileInputDialog()
        {
            InitializeComponent();

            // Index 0 is Include mode; see GetMode.
            ModeSelector.SetSelectedIndex(0);
            Loaded += OnLoaded;
        }

        public InputFileDefinition GetDefinition()
        {
            return inputFileDefinition;
        }

        public void SetDefinition(InputFileDefinition value)
        {
            inputFileDefinition = value;
        }

        public string GetInitialPath()
        {
            return helpText;
        }

        public void SetInitialPath(string value)
        {
            helpText = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Editing happens on a clone, and the definition's FolderPath is replaced only in
                // DoSave.
                TypifiedPath typifiedPath = GetDefinition().FolderPath.Clone();
                // An empty file-system path defaults to the folder of the main form's current
                // file, or to the user's Personal folder when no file is open.
                if (typifiedPath.Type == TypifiedPathType.FileSystem && string.IsNullOrEmpty(typifiedPath.Value))
                {
                    if (!string.IsNullOrEmpty(AppContext.GetMainForm().FilePath))
                    {
                        typifiedPath.Value = FileSystemUtil.SafeGetDirectoryPath(AppContext.GetMainForm().FilePath);
                    }
                    else
                    {
                        typifiedPath.Value = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }

                PathControl.TypifiedPath = typifiedPath;
                FilePanelView.SetPath(PathControl.TypifiedPath);
                FolderPanelView.SetSearchPath(PathControl.TypifiedPath);
                FilePanelView.SetFileDefinition(GetDefinition());
                FolderPanelView.SetDefinition(GetDefinition());
                FolderPanelView.SetExtensionFilter(GetInitialPath());
                SetMode(GetDefinition().Mode);
                SetIncludeFilePaths(GetDefinition().IncludeFilePaths);
                PreviewDirectory();

                // Hooked only after the initial setup, so loading the path is not taken as a
                // change and does not clear the file names.
                PathControl.ValueChanged += OnPathChanged;
                PathControl.TypeChanged += OnPathChanged;
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void UpdateModeView()
        {
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.Include, new UIElement[] { FilePanelView });
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.Easy, new UIElement[] { FolderPanelView });
        }

        /// <summary>
        /// Include mode reloads and redraws the file list, while Easy mode refreshes the folder
        /// panel.
        /// </summary>
        private void PreviewDirectory()
        {
            if (GetMode() == InputFileDefinitionMode.Include)
            {
                FilePanelView.ReloadFiles();
                FilePanelView.RefreshList();
                return;
            }
            FolderPanelView.RefreshFiles();
        }

        // Event Handlers
        private void OnModeChanged(object sender, EventArgs e)
        {
            UpdateModeView();
            PreviewDirectory();
        }

        private void OnPathChanged(object sender, EventArgs e)
        {
            // A new folder makes the picked file names invalid, so they are dropped before the
            // list reloads; Cancel puts them back.
            fileNamesBeforePathChange ??= new List<string>(GetDefinition().FileNames);
            // The ??= above snapshots only on the first change, so after several path changes
            // Cancel still restores the names as they were when the dialog opened.
            GetDefinition().FileNames.Clear();
            PreviewDirectory();
        }

        private bool DoSave()
        {
            // A failed path check leaves the definition untouched. Past it, FolderPath and
            // IncludeFilePaths are written before the active panel's check, so they stay written
            // even if that check returns false.
            if (!PathControl.Validate("directory"))
            {
                return false;
            }

            GetDefinition().FolderPath = PathControl.TypifiedPath;
            GetDefinition().IncludeFilePaths = GetIncludeFilePaths();
            if (GetMode() == InputFileDefinitionMode.Include)
            {
                GetDefinition().Mode = InputFileDefinitionMode.Include;
                return FilePanelView.ValidateSelection();
            }
            GetDefinition().Mode = InputFileDefinitionMode.Easy;
            return FolderPanelView.ApplyToDefinition();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            try
            {
                // DialogResult is set only when the save succeeds, which closes the dialog;
                // otherwise the dialog stays open.
                if (DoSave())
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, null);
            }
        }

        // Properties
        public InputFileDefinitionMode GetMode()
        {
            // Any index other than 0 means Easy.
            if (ModeSelector.GetSelectedIndex() != 0)
            {
                return InputFileDefinitionMode.Easy;
            }
            return InputFileDefinitionMode.Include;
        }

        public void SetMode(InputFileDefinitionMode value)
        {
            ModeSelector.SetSelectedIndex(value == InputFileDefinitionMode.Include ? 0 : 1);
        }

        public bool GetIncludeFilePaths()
        {
            return IncludePathsCheckBox.IsChecked.Value;
        }

        public void SetIncludeFilePaths(bool value)
        {
            IncludePathsCheckBox.IsChecked = value;
        }

        // Static
        public static bool ShowEditor(InputFileDefinition inputFileDefinition, string helpText, Window caller)
        {
            FileInputDialog fileTypes = new FileInputDialog();
            fileTypes.SetInitialPath(helpText);
            fileTypes.Owner = caller;
            if (inputFileDefinition != null)
            {
                fileTypes.SetDefinition(inputFileDefinition);
            }

            // Cancel or closing the window gives false. The definition object the caller passed in
            // is edited in place; file names cleared by a path change are put back on cancel.
            bool accepted = fileTypes.ShowDialog().Value;
            if (!accepted && fileTypes.fileNamesBeforePathChange != null)
            {
                inputFileDefinition.FileNames.Clear();
                fileTypes.fileNamesBeforePathChange.ForEach(inputFileDefinition.FileNames.Add);
            }
            return accepted;
        }
    }
}
