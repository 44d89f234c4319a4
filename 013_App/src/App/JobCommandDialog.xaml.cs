/*
 * Modal dialog that edits one command of a job: its name, the other task it targets, and the
 * parameters passed to that task. ShowEditor stores the job, command, repository, value names and
 * mode, then shows the window. On load the controls are filled from the command, and OK validates,
 * writes the values back into the command and closes with a true result. The window's size and
 * position are restored on initialization and saved on closing through the application settings.
 */
namespace App
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Scheduler;
    using Morph.Wpf.Common.Utils;

    #endregion

    /// <summary>
    /// Interaction logic for JobCommandDialog.xaml
    /// </summary>
    internal sealed partial class JobCommandDialog
    {
        #region Fields

        /// <summary>
        /// The job that owns the command; it is left out of the task list and supplies the value
        /// hints.
        /// </summary>
        private Job currentTask;

        /// <summary>
        /// The command being edited; only Save changes it.
        /// </summary>
        private CommandBase currentJob;

        private TasksRepository<Job> taskRepository;

        private IEnumerable<string> valueNames;

        private bool isEditMode;

        #endregion

        #region Constructors and Destructors

        public JobCommandDialog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods and Operators

        public Job GetCurrentTask()
        {
            return this.currentTask;
        }

        private void SetCurrentTask(Job value)
        {
            this.currentTask = value;
        }

        public CommandBase GetCurrentJob()
        {
            return this.currentJob;
        }

        private void SetCurrentJob(CommandBase value)
        {
            this.currentJob = value;
        }

        public TasksRepository<Job> GetTaskRepository()
        {
            return this.taskRepository;
        }

        private void SetTaskRepository(TasksRepository<Job> value)
        {
            this.taskRepository = value;
        }

        public IEnumerable<string> GetValueNames()
        {
            return this.valueNames;
        }

        private void SetValueNames(IEnumerable<string> value)
        {
            this.valueNames = value;
        }

        public bool IsEditMode()
        {
            return this.isEditMode;
        }

        private void SetEditMode(bool value)
        {
            this.isEditMode = value;
        }

        public static bool ShowEditor(Job task, CommandBase job, TasksRepository<Job> repository, IEnumerable<string> valueNames, bool isEditMode, Window owner)
        {
            var dialog = new JobCommandDialog();
            dialog.SetCurrentTask(task);
            dialog.SetCurrentJob(job);
            dialog.SetTaskRepository(repository);
            dialog.SetValueNames(valueNames);
            dialog.SetEditMode(isEditMode);
            dialog.Owner = owner;
            // A dialog closed without OK leaves DialogResult null, which becomes false here.
            return dialog.ShowDialog().GetValueOrDefault();
        }

        #endregion

        #region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing lets the stored size apply instead of the content size.
            SizeToContent = System.Windows.SizeToContent.Manual;
            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.ReadLocationAndSize();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Placement is saved before the base handler raises Closing, so it is written even
            // when a Closing handler cancels.
            this.SaveLocationAndSize();
            base.OnClosing(e);
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            this.UpdateTitle();
            this.LoadData();
        }

        private void UpdateTitle()
        {
            string prefix = this.IsEditMode() ? ResourceStrings.Get(1453160149) : ResourceStrings.Get(1453160129);
            this.Title = prefix + ResourceStrings.Get(1453153391) + this.GetCurrentJob().GetDisplayName() + ResourceStrings.Get(1453160152);
        }

        private void LoadData()
        {
            this.SetNameText(this.GetCurrentJob().Name);

            // Candidate targets are all tasks in the repository except the owning job, sorted by
            // name.
            var tasks = this.GetTaskRepository().SpaceTasks.Items
                .Except(new[] { this.GetCurrentTask() })
                .OrderBy(task => task.Name);

            Job selectedTask = null;
            // A command with no stored task id starts with no selection.
            if (!string.IsNullOrEmpty(this.GetCurrentJob().GetTaskId()))
            {
                // SingleOrDefault throws if more than one task has the stored id.
                selectedTask = this.GetTaskRepository().SpaceTasks.Items.SingleOrDefault(this.IsCommandTask);
                if (selectedTask == null)
                {
                    // When the stored task is not in the repository, a Job carrying only the
                    // stored id and project is built so the command's target stays selected.
                    // Guid.Parse throws if the stored id is not a GUID.
                    selectedTask = new Job
                    {
                        ID = Guid.Parse(this.GetCurrentJob().GetTaskId()),
                        ProjectPath = this.GetCurrentJob().GetTaskProject()
                    };
                }
            }

            this.taskComboBox.SetObjectItems(tasks, selectedTask, new TaskComparer());
            // Name choices come from the selected task and are set before SetParameters, so the
            // rows are generated with them.
            this.UpdateParameterNames();
            // External jobs create new parameters with the Format type and lose the literal label.
            this.parametersEditor.SetValueTypeDefault(!(this.GetCurrentJob() is ExternalJob));
            this.parametersEditor.SetChoiceValues(this.GetValueNames() ?? new string[0]);
            this.parametersEditor.SetValueHints(this.GetCurrentTask().Parameters.Select(parameter => parameter.Name));
            // The editor works on a clone, so cancelling leaves the command's parameters
            // untouched; Save writes the clone back.
            this.parametersEditor.SetParameters(this.GetCurrentJob().GetParameters().Clone());
            this.UpdateNoteVisibility();
        }

        private bool ValidateInput()
        {
            // Checks run in the order name, task, parameters, and stop at the first failure.
            if (!this.nameBox.TryValidate(ResourceStrings.Get(1453160171), false, null, false))
            {
                return false;
            }

            if (!this.taskComboBox.ValidateRequired(ResourceStrings.Get(1453160070), null))
            {
                return false;
            }

            if (!this.parametersEditor.ValidateParameters(null))
            {
                return false;
            }

            return true;
        }

        private void Save()
        {
            // Runs only after ValidateInput has succeeded. The name is stored trimmed, and the
            // target is stored as its id string and project name.
            this.GetCurrentJob().Name = this.GetNameText();
            this.GetCurrentJob().SetTaskId(this.GetSelectedTask().IdAsString);
            this.GetCurrentJob().SetTaskProject(this.GetSelectedTask().ProjectName);
            this.GetCurrentJob().SetParameters(this.parametersEditor.GetParameters());
            this.GetCurrentJob().SetRepository(this.GetTaskRepository());
        }

        private void UpdateNoteVisibility()
        {
            // Hides the note box when the selected task has no note.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.noteTextBox.Text), this.noteTextBox);
        }

        private void OnTaskSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No selection gives an empty note, and the name choices follow the new task.
            this.noteTextBox.Text = this.GetSelectedTask() != null ? this.GetSelectedTask().Note : string.Empty;
            this.UpdateParameterNames();
            this.UpdateNoteVisibility();
        }

        private void UpdateParameterNames()
        {
            this.parametersEditor.SetNameChoices(this.GetSelectedTask() != null ? this.GetSelectedTask().Parameters.Select(parameter => parameter.Name) : null);
            this.parametersEditor.RefreshItems();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (!this.ValidateInput())
            {
                return;
            }

            this.Save();
            this.DialogResult = true;
        }

        private string GetNameText()
        {
            return this.nameBox.Text.Trim();
        }

        private void SetNameText(string value)
        {
            this.nameBox.Text = value;
        }

        private Job GetSelectedTask()
        {
            return this.taskComboBox.GetSelectedObject() as Job;
        }

        private void SetSelectedTask(Job task)
        {
            this.taskComboBox.SetSelectedObject(task);
        }

        private bool IsCommandTask(Job task)
        {
            // Matches on the id's string form with ordinal string equality.
            return task.IdAsString == this.GetCurrentJob().GetTaskId();
        }

        private void ReadLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetSettings().JobCommandDialogLocationAndSize);
        }

        private void SaveLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetSettings().JobCommandDialogLocationAndSize);
        }

        #endregion
    }
}
