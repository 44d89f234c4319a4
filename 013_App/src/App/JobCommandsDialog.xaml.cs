/*
 * Modal dialog that shows one scheduled job's commands and tasks in two list editors, with each
 * tab header showing its list's item count. OpenDialog sets the job, repository and command names
 * before ShowDialog, so they are available when OnWindowLoaded calls CloneFrom on the job and then
 * fills both lists through ShowJob. Window placement is read from user settings during
 * initialization and written back on closing. The toolbar is hidden for the generic distribution.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Wpf.Common.Utils;

namespace App
{
    /// <summary>
    /// Interaction logic for the job commands dialog.
    /// </summary>
    internal sealed partial class JobCommandsDialog : DialogWindow
    {
        #region Fields
        /// <summary>
        /// These three are set only by OpenDialog, before the window is shown; OnWindowLoaded and
        /// ShowJob read them.
        /// </summary>
        private ScheduledTask job;
        private TasksRepository<ScheduledTask> tasks;
        private IEnumerable<string> commandNames;
        #endregion

        #region Constructors
        public JobCommandsDialog()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Accessors
        public ScheduledTask GetJob()
        {
            return job;
        }
        private void SetJob(ScheduledTask value)
        {
            job = value;
        }
        public TasksRepository<ScheduledTask> GetTasks()
        {
            return tasks;
        }
        private void SetTasks(TasksRepository<ScheduledTask> value)
        {
            tasks = value;
        }
        public IEnumerable<string> GetCommandNames()
        {
            return commandNames;
        }
        private void SetCommandNames(IEnumerable<string> value)
        {
            commandNames = value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Manual sizing is set before the stored placement is read, so content-based sizing does
        /// not override the saved width and height.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // UI chrome
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // size and position
            LoadWindowLocationAndSize();
        }
        /// <summary>
        /// Saving runs before base.OnClosing, so placement is stored even if a Closing handler then
        /// cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs a)
        {
            SaveWindowLocationAndSize();
            // closing event handling
            base.OnClosing(a);
        }
        private void OnWindowLoaded(object sender, RoutedEventArgs a)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // The job must already be set through OpenDialog, and CloneFrom runs before ShowJob so
            // the lists reflect its result.
            this.GetJob().CloneFrom(GetTasks());
            // initialize data context
            ShowJob(GetJob());
            // initialize UI controls
            UpdateTabHeaders();
            UpdateVisibility();
        }
        /// <summary>
        /// Either list control reporting an update rebuilds both headers, keeping the counts
        /// current.
        /// </summary>
        private void OnFoldTasksCommandsControlUpdatedUI(object sender, System.EventArgs e)
        {
            this.UpdateTabHeaders();
        }
        private void OnFileTasksCommandsControlUpdateUI(object sender, System.EventArgs e)
        {
            this.UpdateTabHeaders();
        }
        /// <summary>
        /// Each list is initialized from the task first, then given the repository, then the
        /// command names; both lists receive every step in the same order.
        /// </summary>
        public void ShowJob(ScheduledTask task)
        {
            ProjectName.Text = task.ProjectName;
            CommandsList.InitializeFrom(task);
            TasksList.InitializeFrom(task);

            CommandsList.UpdateUI(GetTasks());
            TasksList.UpdateUI(GetTasks());

            CommandsList.UpdateUI(GetCommandNames());
            TasksList.UpdateUI(GetCommandNames());
        }
        private void UpdateTabHeaders()
        {
            CommandsTab.Header = BuildTabHeader(GuiResources.general_a8244ec3ed3b4141b528c8b884a4dfc2, CommandsList);
            TasksTab.Header = BuildTabHeader(GuiResources.general_0b86b7a999d74aeeaf348801a10d2a30, TasksList);
        }
        private void UpdateVisibility()
        {
            // The toolbar is visible only when the distribution is not the generic one.
            WpfUtil.SetVisibility(!AppHost.IsGenericDistribution(), Toolbar);
        }
        private void LoadWindowLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.GetUserSettings().JobCommandsDialogLocationAndSize);
        }
        private void SaveWindowLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.GetUserSettings().JobCommandsDialogLocationAndSize);
        }
        public static void OpenDialog(ScheduledTask a, TasksRepository<ScheduledTask> b, IEnumerable<string> c, Window d)
        {
            JobCommandsDialog e = new JobCommandsDialog();
            e.SetJob(a);
            e.SetTasks(b);
            e.SetCommandNames(c);
            // The owner is set before ShowDialog, which blocks until the dialog closes.
            e.Owner = d;
            e.ShowDialog();
        }
        internal static string BuildTabHeader(string a, ListEditorBase b)
        {
            // The header is the label plus a separator resource. When the editor has items, a
            // further resource and the count passed through StringUtil.InParentheses are appended.
            // With 0 items nothing is appended; with 3, the text "3" is wrapped.
            return a + GuiResources.general_ed1de6a0f25a4c28b6f51767a7360807 + (b.GetItems().Count > 0 ? GuiResources.general_3f49a01a20554c7883858794aea542c8 + StringUtil.InParentheses(b.GetItems().Count.ToString()) : string.Empty);
        }
        #endregion
    }
}
