/*
 * Edits an InputFileDefinition that picks input files either by explicit selection (FilePath mode,
 * FileSelector) or by pattern (Database mode, FilePatternPanel). Callers set the definition,
 * dataset and filter pattern, then call InitializeFolderPath. That method fills the folder path
 * control and both panels, restores the mode and include-paths toggle, and only then subscribes to
 * change events. Switching the mode toggle shows one panel and reloads its file list.
 * TrySaveDefinition validates the folder path and writes it back, then lets the active panel
 * decide the final result.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for InputFileDefinitionEditor.xaml
    /// </summary>
    internal sealed partial class InputFileDefinitionEditor : UserControl
    {
        #region Fields

        private InputFileDefinition _definition;
        private MetaDataset _metaDataset;
        /// <summary>
        /// Extension list handed to FilePatternPanel; empty unless set before InitializeFolderPath.
        /// </summary>
        private string _filterPattern = string.Empty;

        #endregion Fields

        #region Constructors

        public InputFileDefinitionEditor()
        {
            InitializeComponent();
            // The toggle starts on FilePath; InitializeFolderPath later applies the definition's
            // own mode.
            SetMode(InputFileDefinitionMode.FilePath);
        }

        #endregion Constructors

        #region Methods

        public InputFileDefinition GetFileDefinition()
        {
            return _definition;
        }

        public void SetFileDefinition(InputFileDefinition definition)
        {
            _definition = definition;
        }

        public MetaDataset GetMetaDataset()
        {
            return _metaDataset;
        }

        public void SetMetaDataset(MetaDataset metaDataset)
        {
            _metaDataset = metaDataset;
        }

        public string GetFilterPattern()
        {
            return _filterPattern;
        }

        public void SetFilterPattern(string filterPattern)
        {
            _filterPattern = filterPattern;
        }

        private void ModeToggle_SelectionChanged(object sender, EventArgs e)
        {
            UpdateTypePanels();
            UpdateFileSelectionPanel();
        }

        /// <summary>
        /// Handles both value and type changes of the folder path: the file names chosen so far are
        /// cleared, then the visible panel reloads.
        /// </summary>
        private void SourceFilePath_TypeChanged(object sender, EventArgs e)
        {
            GetFileDefinition().FileNames.Clear();
            UpdateFileSelectionPanel();
        }

        /// <summary>
        /// Requires SetFileDefinition to have been called with a definition that has a FolderPath.
        /// Each call subscribes the change handlers again.
        /// </summary>
        public void InitializeFolderPath()
        {
            try
            {
                #region Folder path

                // Works on a clone so the defaults below reach the definition only when
                // TrySaveDefinition writes the path back.
                var path = GetFileDefinition().FolderPath.Clone();
                // Only an untyped, empty path gets a default. It becomes the directory of the
                // project file when the project has a file path, otherwise the user's Documents
                // folder.
                if (path.Type == TypifiedPathType.None && string.IsNullOrEmpty(path.Value))
                {
                    if (!string.IsNullOrEmpty(Morph.Global.Project.FilePath)) path.Value = FileSystemUtil.SafeGetDirectoryPath(Morph.Global.Project.FilePath);
                    else path.Value = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
                if (GetMetaDataset() == null) FolderPathControl.DisallowFirstValue();
                FolderPathControl.SetTypifiedPathWithColumnNames(path, GetMetaDataset());

                #endregion Folder path

                FileSelector.SetSelectedPath(FolderPathControl.TypifiedPath);
                FilePatternPanel.SetPath(FolderPathControl.TypifiedPath);
                FileSelector.SetDefinition(GetFileDefinition());
                FilePatternPanel.SetExtensionList(GetFilterPattern());
                FilePatternPanel.SetDefinition(GetFileDefinition());
                FileSelector.SetDataset(GetMetaDataset());
                FilePatternPanel.SetMetaDataset(GetMetaDataset());

                // Mode and toggle are restored before the panel updates so UpdateTypePanels shows
                // the panel matching the stored mode.
                SetMode(GetFileDefinition().Mode);
                SetIncludeFilePaths(GetFileDefinition().IncludeFilePaths);

                UpdateTypePanels();
                UpdateFileSelectionPanel();

                // Handlers are attached last, so setting the mode and folder path above does not
                // run them and clear FileNames.
                ModeToggle.SelectionChanged += ModeToggle_SelectionChanged;
                FolderPathControl.ValueChanged += SourceFilePath_TypeChanged;
                FolderPathControl.TypeChanged += SourceFilePath_TypeChanged;
            }
            catch (Exception ex)
            {
                // Any exception during setup is shown in a dialog and the remaining steps are
                // skipped.
                MessageDialogs.ShowException(ex, this);
            }
        }

        /// <summary>
        /// Returns false with the definition untouched when the folder path is invalid. Past that
        /// point, FolderPath and IncludeFilePaths are written even if the panel check then fails.
        /// </summary>
        public bool TrySaveDefinition()
        {
            if (!FolderPathControl.Validate("FileSource.FolderPath", null)) return false;

            GetFileDefinition().FolderPath = FolderPathControl.TypifiedPath;
            GetFileDefinition().IncludeFilePaths = GetIncludeFilePaths();
            // The stored mode is taken from the toggle through GetMode, not from the definition.
            if (GetMode() == InputFileDefinitionMode.FilePath)
            {
                GetFileDefinition().Mode = InputFileDefinitionMode.FilePath;
                return FileSelector.ValidateSelection();
            }
            else
            {
                GetFileDefinition().Mode = InputFileDefinitionMode.Database;
                return FilePatternPanel.CommitToDefinition();
            }
        }

        private void UpdateFileSelectionPanel()
        {
            if (GetMode() == InputFileDefinitionMode.FilePath)
            {
                FileSelector.RefreshItems();
                FileSelector.ApplyFilter();
            }
            else
            {
                FilePatternPanel.RefreshFileList();
            }
        }

        private void UpdateTypePanels()
        {
            if (GetMode() == InputFileDefinitionMode.FilePath)
            {
                WpfUtil.SetVisibility(true, FileSelector);
                WpfUtil.SetVisibility(false, FilePatternPanel);
            }
            else
            {
                WpfUtil.SetVisibility(false, FileSelector);
                WpfUtil.SetVisibility(true, FilePatternPanel);
            }
        }

        public InputFileDefinitionMode GetMode()
        {
            // Any index other than 0, including -1 when nothing is selected, counts as Database.
            if (ModeToggle.SelectedIndex != 0) return InputFileDefinitionMode.Database;
            return InputFileDefinitionMode.FilePath;
        }

        public void SetMode(InputFileDefinitionMode mode)
        {
            ModeToggle.SelectedIndex = mode == InputFileDefinitionMode.FilePath ? 0 : 1;
        }

        public bool GetIncludeFilePaths()
        {
            return IncludePathsToggle.IsChecked.Value;
        }

        public void SetIncludeFilePaths(bool includeFilePaths)
        {
            IncludePathsToggle.IsChecked = includeFilePaths;
        }
        #endregion Methods
    }
}
