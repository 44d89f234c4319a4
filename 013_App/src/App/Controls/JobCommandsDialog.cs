/*
 * Shows a modal window for one scheduled job, in which two list editors, one per tab, are bound to
 * the job, a tasks repository and a set of names. Show stores these three in fields and opens the
 * window. Window_Loaded then reads them, hands them to both lists and fills the tab headers. Each
 * change in either list rebuilds both headers so their item counts stay current. The window's
 * position and size are read from the configuration on initialization and written back on closing.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Scheduler;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Represents a window through which commands of a <see cref="ScheduledJob"/> can be configured.
    /// </summary>
    internal sealed partial class JobCommandsDialog : BaseWindow
    {

        #region Fields
        private ScheduledJob _applicationTask;
        private TasksRepository<ScheduledJob> _repository;
        private IEnumerable<string> _reserved;
        #endregion

        #region Constructors
        public JobCommandsDialog()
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

        public TasksRepository<ScheduledJob> Repository()
        {
            return _repository;
        }

        private void SetRepository(TasksRepository<ScheduledJob> value)
        {
            _repository = value;
        }

        public IEnumerable<string> CommandNames()
        {
            return _reserved;
        }

        private void SetCommandNames(IEnumerable<string> value)
        {
            _reserved = value;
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

        protected override void OnClosing(CancelEventArgs e)
        {
            // Placement is written on every close attempt, before base.OnClosing raises Closing,
            // so it is saved even when a handler then cancels the close.
            SaveWindowLocationAndSize();
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task().CloneTo(Repository());
            LoadTask(Task());
            InitTab();
            UpdatePanelVisibility();
        }

        private void PrimaryList_Changed(object sender, EventArgs e)
        {
            // Rebuilds both headers, not just this list's, so both counts follow the edits.
            InitTab();
        }

        private void SecondaryList_Changed(object sender, EventArgs e)
        {
            InitTab();
        }
        #endregion

        #region Methods

        public void LoadTask(ScheduledJob applicationTask)
        {
            TitleText.Text = applicationTask.DisplayName;
            PrimaryList.Job(applicationTask);
            SecondaryList.Job(applicationTask);
            PrimaryList.Repository(Repository());
            SecondaryList.Repository(Repository());
            PrimaryList.Labels(CommandNames());
            SecondaryList.Labels(CommandNames());
        }

        private void InitTab()
        {
            ParamsTab.Header = BuildHeader("Localize/JobCommandsParameters", PrimaryList);
            SecondTab.Header = BuildHeader("Localize/JobCommandsSchedule", SecondaryList);
        }

        internal static string BuildHeader(string header, AbstractTaskListEditor applicationTaskParams)
        {
            // The result is the header text, a space, then an asterisk and the count passed
            // through StringUtil.InParentheses. With 3 items that is the header, a space, "*" and
            // the parenthesized 3. With 0 items it is only the header and a trailing space. The
            // header strings are used as given.
            return header + " " + (applicationTaskParams.Items().Count > 0 ? "*" + StringUtil.InParentheses(applicationTaskParams.Items().Count.ToString()) : string.Empty);
        }

        private void UpdatePanelVisibility()
        {
            // The commands panel is hidden while AppState.IsEditing() is true; this is set once,
            // on load.
            WpfUtil.SetVisibility(!AppState.IsEditing(), CommandsPanel);
        }

        private void ReadWindowLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppState.GetConfiguration().JobCommandsDialogLocationAndSize);
        }

        private void SaveWindowLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppState.GetConfiguration().JobCommandsDialogLocationAndSize);
        }

        /// <summary>
        /// The arguments are stored before ShowDialog because Window_Loaded reads them. The call
        /// blocks until the window closes and returns no dialog result.
        /// </summary>
        public static void Show(ScheduledJob applicationTask, TasksRepository<ScheduledJob> repository, IEnumerable<string> reserved, Window owner)
        {
            var appTaskChanel = new JobCommandsDialog();
            appTaskChanel.SetTask(applicationTask);
            appTaskChanel.SetRepository(repository);
            appTaskChanel.SetCommandNames(reserved);
            appTaskChanel.Owner = owner;
            appTaskChanel.ShowDialog();
        }
        #endregion
    }
}
