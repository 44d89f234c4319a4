/*
 * Edits one command of a scheduled job in a modal window: its name, the job it runs and its
 * parameters. Show stores the job, the command, the repository, the parameter names and the
 * new-or-existing flag; Window_Loaded builds the title and fills the inputs from them. Choosing a
 * different job in TaskSelector refreshes the parameter value names and the note. OK validates the
 * name, the job choice and the parameters in that order, writes them back to the command only when
 * all pass, then closes with a true result.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.Scheduler;

namespace App.Controls
{
    /// <summary>
    /// Represents a modal popup through which the properties of a <see cref="CommandBase"/> can be edited.
    /// </summary>
    internal sealed partial class JobEditorDialog : BaseWindow
    {
        #region Fields
        private ScheduledJob _applicationTask;
        private CommandBase _taskGroup;
        private TasksRepository<ScheduledJob> _repository;
        private IEnumerable<string> _parameterNames;
        private bool _isNew;
        #endregion
        #region Constructors
        public JobEditorDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public ScheduledJob Task()
        {
            return _applicationTask;
        }

        private void SetTask(ScheduledJob value)
        {
            _applicationTask = value;
        }

        public CommandBase TaskGroup()
        {
            return _taskGroup;
        }

        private void SetTaskGroup(CommandBase value)
        {
            _taskGroup = value;
        }

        public TasksRepository<ScheduledJob> Repository()
        {
            return _repository;
        }

        private void SetRepository(TasksRepository<ScheduledJob> value)
        {
            _repository = value;
        }

        public IEnumerable<string> ParameterNames()
        {
            return _parameterNames;
        }

        private void SetParameterNames(IEnumerable<string> value)
        {
            _parameterNames = value;
        }

        public bool IsNew()
        {
            return _isNew;
        }

        private void SetIsNew(bool value)
        {
            _isNew = value;
        }
        #endregion

        #region Callbacks
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            ReadWindowLocationAndSize();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowLocationAndSize();
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTitle();
            SetInputs();
        }

        private void SetTitle()
        {
            // For example, a new command whose type key is K gets the title "Job/Command - K -
            // CommandCommandSelect"; for an existing one the title starts with "Task/".
            string type = IsNew() ? "Job/" : "Task/";
            Title = type + "Command - " + TaskGroup().GetTypeKey() + " - CommandCommandSelect";
        }

        private void SetInputs()
        {
            SetName(TaskGroup().Name);
            // The job being edited is left out of the choices, and the remaining jobs are sorted
            // by display name.
            var systemTasks = Repository().SpaceTasks.Items.Except(new SingleItemList<ScheduledJob>(Task())).OrderBy(systemTask => systemTask.DisplayName);
            ScheduledJob autoselection = null;
            // A command with no stored task id gets no preselection.
            if (!string.IsNullOrEmpty(TaskGroup().GetTaskId()))
            {
                // Searches all repository jobs, including the one being edited. SingleOrDefault
                // throws if two jobs share the id.
                autoselection = Repository().SpaceTasks.Items.SingleOrDefault(task => task.IdAsString == TaskGroup().GetTaskId());
                if (autoselection == null)
                {
                    // When the referenced job is not in the repository, a project-type job is
                    // built from the stored id and name so the selector still has something to
                    // show. Guid.Parse throws if the stored id is not a GUID.
                    autoselection = new ScheduledJob { ID = Guid.Parse(TaskGroup().GetTaskId()), TaskType = ScriptKind.Project };
                    (autoselection.TaskDefinition as ProjectReference).ProjectPath = TaskGroup().GetTaskName();
                }
            }
            // The selector receives the items, the preselection and a ScheduledJobIdComparer
            // together.
            TaskSelector.SetItems(systemTasks, autoselection, new ScheduledJobIdComparer());
            // Runs before the editor's filter, choices and parameters are set, so the value names
            // come from whichever job the selector holds after SetItems.
            SetParameters();
            // Name filtering is turned off when the command is a JobEntry.
            ParameterEditor.SetFilterEnabled(!(TaskGroup() is JobEntry));
            // A null set of names becomes an empty array.
            ParameterEditor.SetFilterNames(ParameterNames() ?? Array.Empty<string>());
            ParameterEditor.SetChoiceNames(Task().Parameters.Select(p => p.ToString()));
            // The editor is given the result of Clone(). The command's own parameters are replaced
            // only in SaveParameters, after OK.
            ParameterEditor.SetParameters(TaskGroup().GetParameters().Clone());
            SetNote();
        }

        private bool ValidateParameters()
        {
            // Checks run in order (name, then job selection, then parameters), and the first
            // failure returns false, so the later checks are skipped.
            if (NameBox.TryExecuteAction("TaskListIsRequired", false, null, false) == false)
            {
                return false;
            }
            if (TaskSelector.ValidateRequired("SystemTasksListIsRequired", null) == false)
            {
                return false;
            }
            if (ParameterEditor.ValidateAll(null) == false)
            {
                return false;
            }
            return true;
        }

        private void SaveParameters()
        {
            TaskGroup().Name = GetName();
            // SelectedApplicationTask() is dereferenced here. Ok_Click calls this method only
            // after TaskSelector.ValidateRequired has passed.
            TaskGroup().SetTaskId(SelectedApplicationTask().IdAsString);
            TaskGroup().SetTaskName(SelectedApplicationTask().DisplayName);
            TaskGroup().SetParameters(ParameterEditor.GetParameters());
            TaskGroup().SetRepository(Repository());
        }

        private void SetNote()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(NoteBlock.Text), NoteBlock);
        }

        private void MenuCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change of job replaces the note text, refreshes the parameter value names and
            // hides the note when its text is empty.
            NoteBlock.Text = SelectedApplicationTask() != null ? SelectedApplicationTask().Note : string.Empty;
            SetParameters();
            SetNote();
        }

        private void SetParameters()
        {
            // With nothing selected, or a selection that is not a ScheduledJob, null is passed as
            // the value names before the refresh.
            ParameterEditor.SetValueNames(SelectedApplicationTask()?.Parameters.Select(p => p.ToString()));
            ParameterEditor.Refresh();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateParameters() == false)
            {
                return;
            }
            SaveParameters();
            DialogResult = true;
        }

        private string GetName()
        {
            return NameBox.Text.Trim();
        }

        private void SetName(string name)
        {
            NameBox.Text = name;
        }

        private ScheduledJob SelectedApplicationTask()
        {
            // The as cast yields null when the selector's value is not a ScheduledJob.
            return TaskSelector.GetSelectedItemValue() as ScheduledJob;
        }

        private void SetSelectedApplicationTask(ScheduledJob task)
        {
            TaskSelector.SetSelectedItemValue(task);
        }

        private void ReadWindowLocationAndSize()
        {
            // Uses its own configuration entry, separate from the one JobCommandsDialog uses.
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppState.GetConfiguration().JobCommandDialogLocationAndSize);
        }
        private void SaveWindowLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppState.GetConfiguration().JobCommandDialogLocationAndSize);
        }

        public static bool Show(ScheduledJob application, CommandBase task, TasksRepository<ScheduledJob> repository, IEnumerable<string> reserved, bool isNew, Window owner)
        {
            var dlg = new JobEditorDialog();
            dlg.SetTask(application);
            dlg.SetTaskGroup(task);
            dlg.SetRepository(repository);
            dlg.SetParameterNames(reserved);
            dlg.SetIsNew(isNew);
            dlg.Owner = owner;
            // Closing without OK leaves DialogResult null, which GetValueOrDefault turns into
            // false.
            return dlg.ShowDialog().GetValueOrDefault();
        }
        #endregion
    }
}
