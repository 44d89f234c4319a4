/*
 * Edits a scheduled job that runs a project, in a modal window. ShowJobDialog turns away jobs that
 * are not of the Project kind. Otherwise it passes the job to SetTaskDefinition and shows the
 * window. When the window loads, LoadControls copies the job's fields into the controls and reads
 * the project file to fill the result-table list and the parameter grid. Each change of the
 * project path reloads the project and refreshes those controls. On OK, ValidateInputs must pass
 * before the control values are written back into the same job object. Window placement is
 * restored on construction and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Wpf.Common.Utils;

namespace App.Controls
{
    /// &lt;summary>
    /// Implements an edit dialog for a scheduled job which runs a project.
    /// &lt;/summary>
    internal sealed partial class ProjectJobDialog : BaseWindow
  {
    #region Private....

        /// <summary>
        /// The job being edited. It must be set before the window loads, because LoadControls and
        /// PopulateTableComboBoxWithProjectStartModuleTables read it. On OK its fields are
        /// overwritten in place.
        /// </summary>
        private ScheduledJob _taskDefinition;

        /// <summary>
        /// Project read from the current path. It is null when the path is empty, the file is
        /// missing or reading failed. It drives the table list, the parameter grid and parameter
        /// visibility.
        /// </summary>
        private Project _loadedProject;

    private void LoadSettings()
    {
      ConfigurationUtil.ReadWindowLocationAndSize(this, AppState.GetConfiguration().ProjectJobDialogLocationAndSize);
    }

    private void SaveSettings()
    {
      ConfigurationUtil.SaveWindowLocationAndSize(this, AppState.GetConfiguration().ProjectJobDialogLocationAndSize);
    }

        public ProjectJobDialog()
    {
      InitializeComponent();
      // Stored placement is applied after InitializeComponent, so it replaces the size and
      // position set in XAML.
      LoadSettings();
    }

    public ScheduledJob GetTaskDefinition()
    {
      return _taskDefinition;
    }

    public void SetTaskDefinition(ScheduledJob value)
    {
      _taskDefinition = value;
    }

    public ProjectReference GetProjectTaskDefinition()
    {
      return GetTaskDefinition().ProjectTaskDefinition;
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // Manual sizing with a grip lets the restored size stay, and lets the user resize the window
      // freely.
      this.SizeToContent = SizeToContent.Manual;
      this.ResizeMode = ResizeMode.CanResizeWithGrip;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Placement is saved on every close, whether the window was closed by OK, cancel or the
      // title bar.
      SaveSettings();
      base.OnClosing(e);
    }

    /// &lt;remarks>When the project has parameters required to be set before running, then
    /// the project must run the Parameters dialog before running without this dialog.&lt;/remarks>
    private bool PromptParameters
    {
      get => (bool)PromptParametersToggle.IsChecked;
      set => PromptParametersToggle.IsChecked = value;
    }

    #endregion

    #region Settings

    private bool IsDisabled
    {
      // Selector index 1 means disabled and index 0 means enabled; the setter maps the flag back
      // the same way.
      get { return DisabledSelector.GetSelectedIndex() == 1; }
      set { DisabledSelector.SelectIndex(value ? 1 : 0); }
    }

    private string ProjectPath
    {
      get { return ProjectPathInput.GetPathText(); }
      set { ProjectPathInput.SetPathText(value); }
    }

    private string Note
    {
      get { return NoteTextBox.Text; }
      set { NoteTextBox.Text = value; }
    }

    private bool ShowResultTable
    {
      get { return (bool)ResultTableToggle.IsChecked; }
      set { ResultTableToggle.IsChecked = value; }
    }

    private string ResultTableName
    {
      get
      {
        // Index 0 is the sentinel entry that PopulateTableComboBoxWithProjectStartModuleTables
        // always inserts first.
        if (ResultTableSelector.SelectedIndex == 0)
          return string.Empty; // This is not an original table name, this is the 'named NULL' value.
        return ResultTableSelector.SelectedValue as string;
      }
    }

    private bool CloseOnSuccess
    {
      get { return (bool)CloseOnSuccessToggle.IsChecked; }
      set { CloseOnSuccessToggle.IsChecked = value; }
    }

    #endregion

    #region Event handlers

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
      LoadControls();
      Activate();
    }

    private void ProjectPathChanged(object sender, TextChangedEventArgs e)
    {
      OnProjectPathChanged();
    }

    private void ProjectPathInputChanged(object sender, EventArgs e)
    {
      OnProjectPathChanged();
    }

    private void OpenProjectButtonClicked(object sender, RoutedEventArgs e)
    {
      OpenProject();
    }

    private void DisabledSelectorSelectionChanged(object sender, EventArgs e)
    {
      UpdateProjectDependentControls();
    }

    private void SecondaryPickerLinkClicked(object sender, RoutedEventArgs e)
    {
      AppState.ShowHelp();
    }

    private void ShowResultTableCheckBoxChanged(object sender, RoutedEventArgs e)
    {
      UpdateProjectDependentControls();
    }

    private void ParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      UpdateProjectDependentControls();
    }

    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
      if (!ValidateInputs())
        return;
      SetAllDialogPropertiesFromControls();
      // Setting DialogResult closes the modal window and makes ShowDialog return true.
      DialogResult = true;
    }

    #endregion

    #region Project

    private void OnProjectPathChanged()
    {
      // Order matters: the project is loaded before the grid and table list read _loadedProject.
      // UpdateProjectDependentControls runs last, because it reads both the project and the grid
      // items.
      UpdateOpenButtonState();
      LoadProject(ProjectPath);
      ParameterGrid.SetProject(_loadedProject);
      PopulateTableComboBoxWithProjectStartModuleTables();
      UpdateProjectDependentControls();
    }

    private void LoadProject(string projectPath)
    {
      if (!string.IsNullOrEmpty(projectPath))
      {
        try
        {
          // A missing file, or any exception while reading, leaves no project, so a bad path shows
          // no tables and no parameters instead of failing.
          if (File.Exists(projectPath))
          {
            _loadedProject = new Project();
            _loadedProject.ReadFile(projectPath, false);
          }
          else
          {
            _loadedProject = null;
          }
        }
        catch (Exception)
        {
          _loadedProject = null;
        }
      }
      else
      {
        _loadedProject = null;
      }
    }

    /// &lt;summary>
    /// Populates the result table combo box with the tables of the project start module.
    /// The first entry is a special value standing for no table.
    /// &lt;/summary>
    private void PopulateTableComboBoxWithProjectStartModuleTables()
    {
      // Sentinel entry for "no table". Its name comes from the same resource string used when a
      // stored result table name is empty.
      Table noneTable = new Table(ResourceStrings.aau(-1182731749));
      List<Table> tables = new List<Table> { noneTable };
      if (_loadedProject != null && _loadedProject.StartModule != null)
      {
        tables.AddRange(_loadedProject.StartModule.Tables);
        List<string> tableNames = tables.Select(t => t.Name).ToList();
        // The initial selection follows the stored job, not the current toggle. A stored empty
        // name maps to the sentinel, and a job without a result table selects the sentinel.
        if (GetTaskDefinition().ShowResultTable)
        {
          string selectedName = string.IsNullOrEmpty(GetTaskDefinition().ProjectTaskDefinition.ResultTableName)
            ? ResourceStrings.aau(-1182731749)
            : GetTaskDefinition().ProjectTaskDefinition.ResultTableName;
          ResultTableSelector.SetItemsFromStrings(tableNames, selectedName, false);
          return;
        }
        ResultTableSelector.SetItemsFromStrings(tableNames, noneTable.Name, false);
        return;
      }
      // With no project or start module the list holds only the "none" entry and the selection is
      // cleared, so ResultTableName then depends on whatever the selector reports.
      ResultTableSelector.SetItemsFromStrings(new List<string> { noneTable.Name }, noneTable.Name, false);
      ResultTableSelector.ClearSelection();
    }

    private void OpenProject()
    {
      AppState.OpenProject(ProjectPathInput.GetPathText(), null, null);
    }

    /// &lt;summary>
    /// Updates enabled state and visibility of the controls depending on the disabled state and the loaded project.
    /// &lt;/summary>
    private void UpdateProjectDependentControls()
    {
      // When the job is disabled, every editing control is switched off, and the table selector
      // also depends on the result-table toggle.
      bool enabled = !IsDisabled;
      WpfUtil.EnableControls(enabled, ProjectPathInput, NoteTextBox, ResultTableToggle, ParameterGrid, PromptEditor);
      WpfUtil.EnableControls(enabled && ShowResultTable, ResultTableSelector);
      UpdateOpenButtonState();
      // Visibility follows the project's start-module parameters, while the prompt toggle's
      // enabled state follows the grid items. So a project with parameters but an empty grid shows
      // a disabled toggle.
      bool hasParameters = _loadedProject != null && _loadedProject.StartModule != null && _loadedProject.StartModule.Parameters.Count > 0;
      WpfUtil.SetVisibility(!hasParameters, NoParametersText);
      WpfUtil.SetVisibility(hasParameters, PromptParametersToggle, ParameterGrid);
      WpfUtil.EnableControls(enabled && !CollectionUtil.IsListNullOrEmpty(ParameterGrid.GetItems()), PromptParametersToggle);
    }

    private void UpdateOpenButtonState()
    {
      // Only checks that the path text is non-empty, not that the file exists.
      BrowseButton.IsEnabled = !IsDisabled && !string.IsNullOrEmpty(ProjectPathInput.GetPathText());
    }

    #endregion

    #region Load and save

    private void LoadControls()
    {
      ScheduledJob job = GetTaskDefinition();
      IsDisabled = job.IsDisabled;
      // The project is loaded only after ProjectPath is set, because LoadProject is given the path
      // read back from the input control.
      ProjectPath = job.ProjectTaskDefinition.ProjectPath;
      Note = job.Note;
      ShowResultTable = job.ShowResultTable;
      CloseOnSuccess = job.CloseOnSuccess;
      PromptParameters = job.PromptParameters;
      PromptEditor.SetTask(job);
      PromptEditor.LoadSchedule();
      LoadProject(ProjectPath);
      PopulateTableComboBoxWithProjectStartModuleTables();
      ParameterGrid.SetProject(_loadedProject);
      // The grid receives job.Parameters.Copy(). job.Parameters is replaced by the grid's list
      // only in SetAllDialogPropertiesFromControls.
      ParameterGrid.SetItems(job.Parameters.Copy());
      // Adding or removing parameters re-runs UpdateProjectDependentControls, so the prompt
      // toggle's enabled state tracks the grid.
      ParameterGrid.GetItems().CollectionChanged += ParametersCollectionChanged;
      JobHistory.SetItem(job);
      JobHistory.RefreshTags();
      UpdateProjectDependentControls();
    }

        /// &lt;summary>
        /// Verifies that all required fields are filled out. The tab containing the first invalid
        /// field is selected.
        /// &lt;/summary>
        /// &lt;returns>True if valid.&lt;/returns>
        public bool ValidateInputs()
    {
      // Checks run in tab order and stop at the first failure. Each passes a callback that selects
      // the tab holding the invalid field. A result table is required only when its toggle is
      // checked.
      if (!ProjectPathInput.CheckRequiredPath(true, SelectProjectTab))
        return false;
      if (ShowResultTable && !ResultTableSelector.ValidateRequired(ResourceStrings.aau(-1182731669), null))
        return false;
      if (!ParameterGrid.ValidateItems(SelectParametersTab))
        return false;
      if (!PromptEditor.ValidateDaysSelected(SelectPromptTab))
        return false;
      return true;
    }

        /// &lt;summary>
        /// Copies relevant values from each edit control to the edited job.
        /// &lt;/summary>
        private void SetAllDialogPropertiesFromControls()
    {
            ScheduledJob job = GetTaskDefinition();
            job.ProjectTaskDefinition.ProjectPath = ProjectPath;
            job.Note = Note;
            job.ShowResultTable = ShowResultTable;
            job.ProjectTaskDefinition.ResultTableName = ResultTableName;
            job.CloseOnSuccess = CloseOnSuccess;
            job.PromptParameters = PromptParameters;
            // The handler is detached before the grid's list becomes the job's list, so later
            // changes to job.Parameters no longer call back into this dialog.
            ParameterGrid.GetItems().CollectionChanged -= ParametersCollectionChanged;
            job.Parameters = ParameterGrid.GetItems();
            PromptEditor.SaveSchedule();
            JobHistory.SaveTags();
            // The disabled state is applied last, through Disable or Enable rather than by
            // assigning a property.
            if (IsDisabled)
            {
                job.Disable();
                return;
            }
            job.Enable();
    }

    private void SelectProjectTab()
    {
      TabHost.SelectedItem = ProjectTab;
    }

    private void SelectParametersTab()
    {
      TabHost.SelectedItem = ParametersTab;
    }

    private void SelectPromptTab()
    {
      TabHost.SelectedItem = PromptTab;
    }

    #endregion

    public static bool ShowJobDialog(ScheduledJob job, Window owner)
    {
      // Jobs of any other kind get an error message and false, without the window opening.
      if (job.TaskType != ScriptKind.Project)
      {
        MessageDialogs.ShowError(ResourceStrings.aau(-1182731652), owner);
        return false;
      }
      ProjectJobDialog dialog = new ProjectJobDialog();
      dialog.SetTaskDefinition(job);
      dialog.Owner = owner;
      // A null DialogResult, as after closing without OK, becomes false.
      return dialog.ShowDialog().GetValueOrDefault();
    }
        }
}
