/*
 * Edits a ScheduledJob that runs a Python script, through a window of tabs. EditTask rejects jobs
 * of other kinds, attaches the job with SetTask and shows the dialog modally. On load, LoadTask
 * copies the job and its PythonScriptStep into the controls, and UpdateControls then keeps
 * enabling and visibility in step with the state selector, radio buttons and parameter list. OK
 * runs Validate, and only when it passes does SaveTask write the controls back into the job and
 * close the window with a true result. The window's position and size are read from the app
 * configuration in the constructor and written back on every close.
 */
namespace App.Controls
{
    /// <summary>
    /// Interaction logic for PythonJobDialog.xaml
    /// </summary>
    internal sealed partial class PythonJobDialog : BaseWindow
    {
        /// <summary>
        /// The job being edited. It must be set through SetTask before the window loads, because
        /// LoadTask reads it at once.
        /// </summary>
        ScheduledJob task;

        public ScheduledJob GetTask()
        {
            return task;
        }
        public void SetTask(ScheduledJob job)
        {
            task = job;
        }

        /// <summary>
        /// The Python-specific part of the job. Load and save read and write script path,
        /// environment, working directory, arguments and output options through it.
        /// </summary>
        public PythonScriptStep GetPythonTask()
        {
            return this.GetTask().PythonTaskDefinition;
        }

        public PythonJobDialog()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the window exists before its stored placement is
            // applied.
            RestoreWindowPlacement();
        }


        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            // Loading waits for the Loaded event because SetTask is called after the constructor,
            // in EditTask.
            LoadTask();
            this.Activate();
        }

        private void OnExploreClick(object sender, System.Windows.RoutedEventArgs args)
        {
            ExploreScript();
        }

        private void OnStateChanged(object sender, System.EventArgs args)
        {
            UpdateControls();
        }

        private void OnNoteLinkClicked(object sender, System.Windows.RoutedEventArgs args)
        {
            AppState.ShowNoteHelp();
        }

        private void OnStatusLinkClicked(object sender, System.Windows.RoutedEventArgs args)
        {
            AppState.ShowHelp();
        }

        private void OnEnvironmentChecked(object sender, System.Windows.RoutedEventArgs args)
        {
            UpdateControls();
        }

        private void OnWorkingDirectoryChecked(object sender, System.Windows.RoutedEventArgs args)
        {
            UpdateControls();
        }

        private void OnParametersLinkClicked(object sender, System.Windows.RoutedEventArgs args)
        {
            AppState.ShowHelp();
        }

        /// <summary>
        /// Hooked onto the edited parameter list in LoadTask. Adding the first parameter or
        /// removing the last one changes whether PromptParametersToggle is enabled.
        /// </summary>
        private void OnParametersChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            UpdateControls();
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args)
        {
            // An invalid form keeps the dialog open and leaves the job untouched.
            if (!Validate())
            {
                return;
            }

            SaveTask();
            // Setting DialogResult closes the modal window, and ShowDialog returns true to
            // EditTask.
            this.DialogResult = true;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // OnInitialized runs once the XAML has been applied, so these two settings take
            // precedence over any set in markup.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Saves placement whether the dialog was accepted or cancelled.
            SaveWindowPlacement();
            base.OnClosing(e);
        }

        private void ExploreScript()
        {
            Morph.CSContracts.Util.FileSystemUtil.ExploreFile(ScriptPathBox.GetPathText());
        }

        private void UpdateControls()
        {
            bool enabled = !IsDisabled();
            // When the state selector marks the job disabled, these editors are greyed out. The
            // state selector itself stays usable so the job can be enabled again.
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(enabled, ScriptPathBox, NotesTextBox, ShowResultToggle, ParameterEditor, ScriptOptions);

            UpdateExploreButton();
            // The virtual environment path box is shown only for the VirtualEnv option, and the
            // working directory box only for the Other option.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetEnvironmentType() == Morph.CSContracts.PythonEnvironmentType.VirtualEnv, VirtualEnvPathBox);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetWorkingDirectoryMode() == ScriptLocation.Other, WorkingDirectoryBox);

            // Prompting for parameters is enabled only when the job is enabled and at least one
            // parameter exists.
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(enabled && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(ParameterEditor.GetItems()), PromptParametersToggle);
        }

        private void UpdateExploreButton()
        {
            // Explore needs both an enabled job and a non-empty script path.
            ExploreButton.IsEnabled = !IsDisabled() && !string.IsNullOrEmpty(ScriptPathBox.GetPathText());
        }

        private void LoadTask()
        {
            // Sets the state selector first, so the final UpdateControls call sees the stored
            // enabled or disabled state.
            this.SetDisabled(this.GetTask().IsDisabled);

            this.SetScriptPath(GetPythonTask().ScriptPath);
            SetNote(this.GetTask().Note);
            SetShowResultTable(this.GetTask().ShowResultTable);
            SetCloseOnSuccess(this.GetTask().CloseOnSuccess);

            this.SetEnvironmentType(GetPythonTask().PythonEnvironmentType);
            SetVirtualEnvPath(GetPythonTask().VirtualEnvPath);
            this.SetWorkingDirectoryMode(GetPythonTask().WorkingDirectoryMode);
            SetWorkingDirectory(GetPythonTask().WorkingDirectory);
            SetArguments(GetPythonTask().Arguments);
            SetConvertOutput(GetPythonTask().ConvertStdoutIntoStatusMessages);
            SetPromptParameters(this.GetTask().PromptParameters);

            // The schedule editor receives the job itself and loads its schedule from it.
            ScriptOptions.SetTask(this.GetTask());
            ScriptOptions.LoadSchedule();

            // The editor works on a copy, so adding or removing parameters leaves the job's list
            // unchanged unless SaveTask assigns the edited list.
            ParameterEditor.SetItems(this.GetTask().Parameters.Copy());
            ParameterEditor.GetItems().CollectionChanged += OnParametersChanged;

            ValueEditor.SetItem(this.GetTask());
            ValueEditor.RefreshTags();

            UpdateControls();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, passing each check a method
        /// that selects a tab. Working directory and virtual environment paths are checked only
        /// when their option is selected.
        /// </summary>
        public bool Validate()
        {
            if (!ScriptPathBox.CheckRequiredPath(true, SelectScriptTab))
            {
                return false;
            }

            if (GetWorkingDirectoryMode() == ScriptLocation.Other && !WorkingDirectoryBox.ValidateInput(true, SelectVirtualEnvTab))
            {
                return false;
            }

            if (GetEnvironmentType() == Morph.CSContracts.PythonEnvironmentType.VirtualEnv && !VirtualEnvPathBox.ValidateInput(true, SelectVirtualEnvTab))
            {
                return false;
            }

            if (!ParameterEditor.ValidateItemNames(SelectParametersTab))
            {
                return false;
            }

            if (!ScriptOptions.ValidateDaysSelected(SelectScriptOptionsTab))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes every control value back into the job. Only OnOkClick calls it, after Validate
        /// has passed.
        /// </summary>
        private void SaveTask()
        {
            GetPythonTask().ScriptPath = GetScriptPath();
            this.GetTask().Note = GetNote();
            this.GetTask().ShowResultTable = GetShowResultTable();
            this.GetTask().CloseOnSuccess = GetCloseOnSuccess();

            GetPythonTask().PythonEnvironmentType = GetEnvironmentType();
            // The virtual environment path is stored only for VirtualEnv. Otherwise it is cleared,
            // so a stale path does not remain.
            if (GetEnvironmentType() == Morph.CSContracts.PythonEnvironmentType.VirtualEnv)
            {
                GetPythonTask().VirtualEnvPath = GetVirtualEnvPath();
            }
            else
            {
                GetPythonTask().VirtualEnvPath = string.Empty;
            }
            GetPythonTask().WorkingDirectoryMode = GetWorkingDirectoryMode();
            // The same rule applies to the working directory: it is kept only in Other mode and
            // emptied otherwise.
            if (GetPythonTask().WorkingDirectoryMode == ScriptLocation.Other)
            {
                GetPythonTask().WorkingDirectory = GetWorkingDirectory();
            }
            else
            {
                GetPythonTask().WorkingDirectory = string.Empty;
            }
            GetPythonTask().Arguments = GetArguments();
            GetPythonTask().ConvertStdoutIntoStatusMessages = GetConvertOutput();
            this.GetTask().PromptParameters = GetPromptParameters();

            // The handler is detached before the edited list becomes the job's list, so later
            // changes to the job's parameters no longer reach this dialog.
            ParameterEditor.GetItems().CollectionChanged -= OnParametersChanged;
            this.GetTask().Parameters = ParameterEditor.GetItems();

            ScriptOptions.SaveSchedule();
            ValueEditor.SaveTags();

            // Enable or Disable runs last, after all other fields have been written.
            if (IsDisabled())
            {
                this.GetTask().Disable();
            }
            else
            {
                this.GetTask().Enable();
            }
        }

        private void SelectScriptTab()
        {
            MainTabControl.SelectedItem = ScriptTab;
        }

        private void SelectVirtualEnvTab()
        {
            MainTabControl.SelectedItem = VirtualEnvTab;
        }

        private void SelectParametersTab()
        {
            MainTabControl.SelectedItem = ParametersTab;
        }

        private void SelectScriptOptionsTab()
        {
            MainTabControl.SelectedItem = ScriptOptionsTab;
        }

        /// <summary>
        /// StateFlag index 1 means disabled and index 0 means enabled. SetDisabled uses the same
        /// mapping.
        /// </summary>
        private bool IsDisabled()
        {
            return StateFlag.GetSelectedIndex() == 1;
        }

        private void SetDisabled(bool disabled)
        {
            StateFlag.SelectIndex(disabled ? 1 : 0);
        }

        private string GetScriptPath()
        {
            return ScriptPathBox.GetPathText();
        }

        private void SetScriptPath(string path)
        {
            ScriptPathBox.SetPathText(path);
        }

        private string GetNote()
        {
            return NotesTextBox.Text;
        }

        private void SetNote(string note)
        {
            NotesTextBox.Text = note;
        }

        private bool GetShowResultTable()
        {
            return ShowResultToggle.IsChecked.Value;
        }

        private void SetShowResultTable(bool value)
        {
            ShowResultToggle.IsChecked = value;
        }

        private bool GetCloseOnSuccess()
        {
            return CloseOnSuccessToggle.IsChecked.Value;
        }

        private void SetCloseOnSuccess(bool value)
        {
            CloseOnSuccessToggle.IsChecked = value;
        }

        /// <summary>
        /// Any state other than the system Python radio being checked reads back as VirtualEnv.
        /// </summary>
        private Morph.CSContracts.PythonEnvironmentType GetEnvironmentType()
        {
            if (SystemPythonRadio.IsChecked.Value)
            {
                return Morph.CSContracts.PythonEnvironmentType.Default;
            }

            return Morph.CSContracts.PythonEnvironmentType.VirtualEnv;
        }

        /// <summary>
        /// Environment types other than these two leave both radio buttons as they were.
        /// </summary>
        private void SetEnvironmentType(Morph.CSContracts.PythonEnvironmentType type)
        {
            if (type == Morph.CSContracts.PythonEnvironmentType.Default)
            {
                SystemPythonRadio.IsChecked = true;
            }
            else if (type == Morph.CSContracts.PythonEnvironmentType.VirtualEnv)
            {
                VirtualEnvRadio.IsChecked = true;
            }
        }

        private string GetVirtualEnvPath()
        {
            return VirtualEnvPathBox.Text.Trim();
        }

        private void SetVirtualEnvPath(string path)
        {
            VirtualEnvPathBox.Text = path;
        }

        private ScriptLocation GetWorkingDirectoryMode()
        {
            if (PythonScriptRadio.IsChecked.Value)
            {
                return ScriptLocation.PythonScript;
            }

            return ScriptLocation.Other;
        }

        /// <summary>
        /// Every mode other than PythonScript selects the Other directory radio button.
        /// </summary>
        private void SetWorkingDirectoryMode(ScriptLocation mode)
        {
            if (mode == ScriptLocation.PythonScript)
            {
                PythonScriptRadio.IsChecked = true;
            }
            else
            {
                OtherDirectoryRadio.IsChecked = true;
            }
        }

        private string GetWorkingDirectory()
        {
            return WorkingDirectoryBox.Text.Trim();
        }

        private void SetWorkingDirectory(string directory)
        {
            WorkingDirectoryBox.Text = directory;
        }

        private string GetArguments()
        {
            return ArgumentsBox.Text.Trim();
        }

        private void SetArguments(string arguments)
        {
            ArgumentsBox.Text = arguments;
        }

        private bool GetConvertOutput()
        {
            return ConvertOutputToggle.IsChecked.Value;
        }

        private void SetConvertOutput(bool value)
        {
            ConvertOutputToggle.IsChecked = value;
        }

        private bool GetPromptParameters()
        {
            return PromptParametersToggle.IsChecked.Value;
        }

        private void SetPromptParameters(bool value)
        {
            PromptParametersToggle.IsChecked = value;
        }

        private void RestoreWindowPlacement()
        {
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, AppState.GetConfiguration().PythonJobDialogLocationAndSize);
        }

        private void SaveWindowPlacement()
        {
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, AppState.GetConfiguration().PythonJobDialogLocationAndSize);
        }

        public static bool EditTask(ScheduledJob job, System.Windows.Window owner)
        {
            // A job of another type gets an error message and a false result, and no dialog is
            // opened.
            if (job.TaskType != ScriptKind.PythonScript)
            {
                MessageDialogs.ShowError(ResourceStrings.GetString(-1182732174), owner);
                return false;
            }

            PythonJobDialog dialog = new PythonJobDialog();
            dialog.SetTask(job);
            dialog.Owner = owner;

            // GetValueOrDefault turns a null result into false, so only an accepted dialog returns
            // true.
            return dialog.ShowDialog().GetValueOrDefault();
        }
    }
}
