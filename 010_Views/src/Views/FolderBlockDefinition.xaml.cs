/*
 * Dialog that edits an InputFileDefinition for a folder of input files. Edit creates the window,
 * sets the file path and the definition, saves a copy of FileNames, shows the dialog, and puts
 * FileNames back if it is cancelled. On load the folder path is filled in, with an empty absolute
 * path defaulted, and passed to FolderPanel (Basic mode) and PatternPanel (Advanced mode). Mode
 * and include flag are then restored, and path-change handlers are attached that clear FileNames.
 * OK checks the path, writes folder, include flag and mode into the definition, and closes only if
 * the active panel accepts.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FolderBlockDefinition.xaml
    /// </summary>
    internal sealed partial class FolderBlockDefinition : BlockDefinition
    {
        public FolderBlockDefinition()
        {
            InitializeComponent();

            // Index 0 stands for Basic mode, as GetMode reads it.
            ModeSelector.SetSelectedIndex(0);

            this.Loaded += FolderBlockDefinition_Loaded;
        }


        #region BlockDefinition interface members

        /// <summary>
        /// Set by Edit only when it is given a non-null definition; Loaded and OK use it without a
        /// null check, so a missing definition throws there and is reported.
        /// </summary>
        InputFileDefinition _InputFileDefinition = null;
        public InputFileDefinition GetInputDefinition()
        {
            return _InputFileDefinition;
        }

        public void SetInputDefinition(InputFileDefinition value)
        {
            _InputFileDefinition = value;
        }

        /// <summary>
        /// Holds the filePath passed to Edit; on load it is given to PatternPanel as its search
        /// extensions.
        /// </summary>
        string _FilePath = string.Empty;
        public string GetSelectedValue()
        {
            return _FilePath;
        }

        public void SetSelectedValue(string value)
        {
            _FilePath = value;
        }

        #endregion

        #region Window event handlers

        private void FolderBlockDefinition_Loaded(object sender, EventArgs e)
        {
            try
            {
                TypifiedPath defaultTypifiedFolderPath = GetInputDefinition().FolderPath.Clone();
                // Only an absolute path with an empty value gets a default: the directory of the
                // default file path if there is one, otherwise the user's Personal folder.
                if (defaultTypifiedFolderPath.Type == TypifiedPathType.Absolute && string.IsNullOrEmpty(defaultTypifiedFolderPath.Value))
                {
                    if (!string.IsNullOrEmpty(AppServices.GetDefault().FilePath))
                        defaultTypifiedFolderPath.Value = FileSystemUtil.SafeGetDirectoryPath(AppServices.GetDefault().FilePath);
                    else
                        defaultTypifiedFolderPath.Value = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                FolderPathControl.TypifiedPath = defaultTypifiedFolderPath;

                // Both panels get the same path so that either mode starts from the chosen folder.
                FolderPanel.SetTypifiedPath(FolderPathControl.TypifiedPath);
                PatternPanel.SetSearchPath(FolderPathControl.TypifiedPath);

                FolderPanel.SetInputFileDefinition(GetInputDefinition());
                PatternPanel.SetInputDefinition(GetInputDefinition());

                // The stored file path sets the pattern panel's extensions.
                PatternPanel.SetSearchExtensions(GetSelectedValue());

                SetMode(GetInputDefinition().Mode);
                SetIncludeFilePaths(GetInputDefinition().IncludeFilePaths);

                // Only the panel for the current mode reloads its files here.
                ShowVisibleMode();

                // The handlers are attached after setup, so the assignments above cannot run them
                // and clear FileNames.
                FolderPathControl.ValueChanged += typifiedFolderPathControl_ValueChanged;
                FolderPathControl.TypeChanged += typifiedFolderPathControl_ValueChanged;
            }
            catch (Exception exc)
            {
                ReportError(exc, null);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            this.SizeToContent = SizeToContent.Manual;
            // The window is sized by hand and can be resized with a grip.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        #endregion

        #region Event handlers

        void HandleModeControls()
        {
            // Exactly one panel is visible: FolderPanel in Basic mode, PatternPanel in Advanced
            // mode.
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.Basic,
                FolderPanel);
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.Advanced,
                PatternPanel);
        }

        void ShowVisibleMode()
        {
            if (GetMode() == InputFileDefinitionMode.Basic)
            {
                // Basic mode reloads the folder's files before refreshing the list; Advanced mode
                // only refreshes the pattern-matched list.
                FolderPanel.ReloadFiles();
                FolderPanel.RefreshList();
            }
            else
                PatternPanel.RefreshFileList();
        }

        private void modeCbx_SelectionChanged(object sender, EventArgs e)
        {
            HandleModeControls();
            ShowVisibleMode();
        }

        void typifiedFolderPathControl_ValueChanged(object sender, EventArgs e)
        {
            // A change of folder value or path type drops the chosen file names before the visible
            // panel refreshes.
            GetInputDefinition().FileNames.Clear();
            ShowVisibleMode();
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Validate

                // When the path fails validation, the method returns and the dialog stays open.
                if (!FolderPathControl.Validate(ResourceStrings.Lookup(1419660765), null))
                    return;

                #endregion

                // These writes happen before the panel check, so they remain in the definition
                // even when that check keeps the dialog open.
                GetInputDefinition().FolderPath = FolderPathControl.TypifiedPath;
                GetInputDefinition().IncludeFilePaths = GetIncludeFilePaths();
                if (GetMode() == InputFileDefinitionMode.Basic)
                {
                    GetInputDefinition().Mode = InputFileDefinitionMode.Basic;
                    // Without selected files in Basic mode the dialog stays open.
                    if (!FolderPanel.HasSelectedFiles())
                        return;
                }
                else
                {
                    GetInputDefinition().Mode = InputFileDefinitionMode.Advanced;
                    // The pattern panel writes its settings into the definition; false keeps the
                    // dialog open.
                    if (!PatternPanel.CommitToDefinition())
                        return;
                }

                DialogResult = true;
            }
            catch (Exception exc)
            {
                ReportError(exc, null);
            }
        }

        #endregion

        public InputFileDefinitionMode GetMode()
        {
            // Any index other than 0 counts as Advanced.
            if (ModeSelector.GetSelectedIndex() != 0)
                return InputFileDefinitionMode.Advanced;
            else
                return InputFileDefinitionMode.Basic;
        }

        public void SetMode(InputFileDefinitionMode mode)
        {
            // Basic maps to index 0 and every other mode maps to index 1.
            ModeSelector.SetSelectedIndex(mode == InputFileDefinitionMode.Basic ? 0 : 1);
        }

        public bool GetIncludeFilePaths()
        {
            return IncludePathsBox.IsChecked.Value;
        }

        public void SetIncludeFilePaths(bool value)
        {
            IncludePathsBox.IsChecked = value;
        }

        /// <summary>
        /// Returns true only when the dialog was closed with OK; the definition is changed in place
        /// rather than returned.
        /// </summary>
        public static bool Edit(InputFileDefinition inputFileDefinition,
            string filePath,
            System.Windows.Window owner)
        {
            FolderBlockDefinition tbd = new FolderBlockDefinition();
            tbd.SetSelectedValue(filePath);
            tbd.Owner = owner;

            FolderBlockDefinition subform = tbd;
            // A null definition is not set, so the dialog's definition stays null.
            if (inputFileDefinition != null)
                subform.SetInputDefinition(inputFileDefinition);

            // The dialog edits the file names in place (a folder change clears them, the folder
            // panel ticks them), so they are kept here for a cancelled dialog to put back.
            List<string> savedFileNames = inputFileDefinition?.FileNames.ToList();
            bool result = subform.ShowDialog().Value;
            // With a null definition there is no saved copy and nothing to restore; otherwise the
            // saved names replace the edited ones.
            if (!result && savedFileNames != null)
            {
                inputFileDefinition.FileNames.Clear();
                foreach (string name in savedFileNames)
                    inputFileDefinition.FileNames.Add(name);
            }
            return result;
        }
    }
}
