using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors
{
    internal sealed partial class InputFileDialog : DialogWindowBase
    {
        private Morph.CSContracts.Actions.InputFileDefinition _inputFileDefinition;

        public Morph.CSContracts.Actions.InputFileDefinition GetInputFileDefinition()
        {
            return _inputFileDefinition;
        }

        /// <summary>
        /// Set the settings to edit
        /// </summary>
        /// <param name="eb"></param>
        public void SetInputFileDefinition(Morph.CSContracts.Actions.InputFileDefinition eb)
        {
            _inputFileDefinition = eb;
        }

        private string _defaultFilter = string.Empty;

        // The stored file names as they were before a path change cleared them, so that Cancel
        // can put them back.
        private List<string> _fileNamesBeforePathChange;

        public string GetFilePattern()
        {
            return _defaultFilter;
        }

        /// <summary>
        /// Set the file pattern
        /// </summary>
        /// <param name="s"></param>
        public void SetFilePattern(string s)
        {
            _defaultFilter = s;
        }

        public InputFileDialog()
        {
            InitializeComponent();

            // Set the default tab to folder
            ModeSelector.nml(0);

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Form loaded event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // Form setup waits for Loaded because ShowForDefinition sets the definition and the
            // file pattern only after the constructor has run.
            InitializeForm();
        }

        /// <summary>
        /// Resize window
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The window keeps its 600 by 450 size instead of fitting its content, and the user
            // can resize it with the grip.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Show or hide user interface controls
        /// </summary>
        private void UpdateVisibility()
        {
            // Both panels share one grid cell, so exactly one of them is visible at a time.
            WpfUtil.SetVisibility(GetMode() == Morph.CSContracts.InputFileDefinitionMode.Disk, FileListPanel);
            WpfUtil.SetVisibility(GetMode() == Morph.CSContracts.InputFileDefinitionMode.M365, PatternPanel);
        }

        /// <summary>
        /// Form initialization logic
        /// </summary>
        private void InitializeForm()
        {
            try
            {
                // The path is edited as a copy, so the stored FolderPath stays unchanged until
                // ApplySettings copies it back after validation.
                TypifiedPath folderPath = GetInputFileDefinition().FolderPath.Clone();

                // An empty physical path falls back to the current document's folder, or to My
                // Documents when no document path is set.
                if (folderPath.Type == TypifiedPathType.PhysicalPath
                    && string.IsNullOrEmpty(folderPath.Value))
                {
                    if (!string.IsNullOrEmpty(CommandContext.dvz().FilePath))
                    {
                        folderPath.Value = Morph.CSContracts.Util.FileSystemUtil.SafeGetDirectoryPath(CommandContext.dvz().FilePath);
                    }
                    else
                    {
                        folderPath.Value = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    }
                }

                FolderPathControl.TypifiedPath = folderPath;

                FileListPanel.see(FolderPathControl.TypifiedPath);
                PatternPanel.achl(FolderPathControl.TypifiedPath);
                FileListPanel.sec(GetInputFileDefinition());
                PatternPanel.achu(GetFilePattern());
                PatternPanel.acho(GetInputFileDefinition());

                // Visibility and preview both read GetMode, so the saved mode must be selected
                // before they run.
                SetMode(GetInputFileDefinition().Mode);
                SetIncludeFilePaths(GetInputFileDefinition().IncludeFilePaths);
                UpdateVisibility();
                UpdatePreview();

                // Handlers are attached only after the saved values are loaded, so loading them
                // does not fire OnPathChanged and clear the stored file names.
                ModeSelector.dje_zQA443KHW52AAU6Z_ejd += OnModeChanged;
                FolderPathControl.ValueChanged += OnPathChanged;
                FolderPathControl.TypeChanged += OnPathChanged;
            }
            catch (Exception ex)
            {
                abgq(ex, null);
            }
        }

        /// <summary>
        /// Update file name preview
        /// </summary>
        private void UpdatePreview()
        {
            if (GetMode() == Morph.CSContracts.InputFileDefinitionMode.Disk)
            {
                FileListPanel.sdx();
                FileListPanel.sdy();
            }
            else
            {
                PatternPanel.achs();
            }
        }

        /// <summary>
        /// Data source type select change event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnModeChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
            UpdatePreview();
        }

        /// <summary>
        /// Path or folder type change event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPathChanged(object sender, EventArgs e)
        {
            // File names chosen under the old folder no longer apply, so they are cleared from the
            // definition itself, not only from the preview; Cancel restores them.
            if (_fileNamesBeforePathChange == null)
            {
                _fileNamesBeforePathChange = new List<string>(GetInputFileDefinition().FileNames);
            }
            GetInputFileDefinition().FileNames.Clear();
            UpdatePreview();
        }

        /// <summary>
        /// Validate the input and store it in the settings
        /// </summary>
        /// <returns></returns>
        private bool ApplySettings()
        {
            if (!FolderPathControl.Validate(ResourceLookup.aus(167742016), null))
            {
                return false;
            }

            // These two values are written before the mode-specific check below, so they stay
            // stored even when that check returns false.
            GetInputFileDefinition().FolderPath = FolderPathControl.TypifiedPath;
            GetInputFileDefinition().IncludeFilePaths = GetIncludeFilePaths();

            if (GetMode() == Morph.CSContracts.InputFileDefinitionMode.Disk)
            {
                GetInputFileDefinition().Mode = Morph.CSContracts.InputFileDefinitionMode.Disk;
                return FileListPanel.sef();
            }
            else
            {
                GetInputFileDefinition().Mode = Morph.CSContracts.InputFileDefinitionMode.M365;
                return PatternPanel.acib();
            }
        }

        /// <summary>
        /// OK button click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ApplySettings())
                {
                    // Setting DialogResult closes the window. On a failed check the dialog stays
                    // open for correction.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                abgq(ex, null);
            }
        }

        /// <summary>
        /// Gets the selected data source type
        /// </summary>
        /// <returns></returns>
        public Morph.CSContracts.InputFileDefinitionMode GetMode()
        {
            // Index 0 is the disk folder. Any other index is treated as M365.
            if (ModeSelector.nmk() == 0)
            {
                return Morph.CSContracts.InputFileDefinitionMode.Disk;
            }
            else
            {
                return Morph.CSContracts.InputFileDefinitionMode.M365;
            }
        }

        /// <summary>
        /// Set the selected data source type
        /// </summary>
        /// <param name="mode"></param>
        public void SetMode(Morph.CSContracts.InputFileDefinitionMode mode)
        {
            // This is the inverse of GetMode: Disk maps to index 0 and every other mode maps to
            // index 1.
            ModeSelector.nml(mode == Morph.CSContracts.InputFileDefinitionMode.Disk ? 0 : 1);
        }

        /// <summary>
        /// Gets whether to include file paths
        /// </summary>
        /// <returns></returns>
        public bool GetIncludeFilePaths()
        {
            return IncludeOptionCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Set whether to include file paths
        /// </summary>
        /// <param name="include"></param>
        public void SetIncludeFilePaths(bool include)
        {
            IncludeOptionCheckBox.IsChecked = include;
        }

        /// <summary>
        /// Show form
        /// </summary>
        /// <param name="inputFileDefinition"></param>
        /// <param name="defaultFilter"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static bool ShowForDefinition(Morph.CSContracts.Actions.InputFileDefinition inputFileDefinition, string defaultFilter, Window owner)
        {
            InputFileDialog activityInputFileSettingsControl = new InputFileDialog();

            activityInputFileSettingsControl.SetFilePattern(defaultFilter);
            activityInputFileSettingsControl.Owner = owner;

            if (inputFileDefinition != null)
            {
                activityInputFileSettingsControl.SetInputFileDefinition(inputFileDefinition);
            }

            // The result is true only when OK passed ApplySettings. Cancel or closing the window
            // gives false, and puts back the file names that a path change cleared.
            bool accepted = activityInputFileSettingsControl.ShowDialog().Value;
            if (!accepted && activityInputFileSettingsControl._fileNamesBeforePathChange != null)
            {
                var fileNames = activityInputFileSettingsControl.GetInputFileDefinition().FileNames;
                fileNames.Clear();
                foreach (string fileName in activityInputFileSettingsControl._fileNamesBeforePathChange)
                {
                    fileNames.Add(fileName);
                }
            }
            return accepted;
        }
    }
}
