/*
 * Edits the ordered command list of a scheduled job inside a WPF user control, showing each
 * command as a CommandViewModel row. Setting Job loads the commands through the abstract
 * GetCommandsFromTask and replaces Items. Add, edit, remove and reorder actions go through
 * dialogs, then write back through the abstract AddEntry, RemoveEntry or SetEntries hooks. After
 * add, edit or remove, the control raises Changed and saves the job to the repository's SpaceTasks
 * if its ID is still found there; otherwise it shows an error. Repository and Job must be set
 * before these actions, because both are dereferenced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Scheduler;
using Morph.CSContracts.Util;

using Morph.Wpf.Common.Utils;
using Morph.Controls;


namespace App.Controls
{
    internal abstract partial class AbstractTaskListEditor : UserControl
    {
        #region Public Members

        private TasksRepository<ScheduledJob> _schedulerService;
        private IEnumerable<string> _notAllowedCommands;
        /// <summary>
        /// The job being edited; add, edit and remove read its ID and DisplayName, so it must be
        /// non-null when those run.
        /// </summary>
        private ScheduledJob _currentTask;

        public event EventHandler Changed;

        /// <summary>
        /// The abstract text getters run from the base constructor, before any subclass constructor
        /// body, so they must not rely on subclass fields.
        /// </summary>
        public AbstractTaskListEditor()
        {
            InitializeComponent();

            HeaderLabel.Text = GetTitle();
            EmptyText.Text = GetNoItemLabel();
            TitleText.Text = GetCommandsListText();
            // Starting with an empty collection means Items() is non-null before any job is
            // assigned.
            Items(new ObservableCollection<CommandViewModel>());
        }

        public TasksRepository<ScheduledJob> Repository() => _schedulerService;
        public void Repository(TasksRepository<ScheduledJob> schedulerService) => _schedulerService = schedulerService;

        public IEnumerable<string> Labels() => _notAllowedCommands;
        public void Labels(IEnumerable<string> notAllowedCommands) => _notAllowedCommands = notAllowedCommands;

        #endregion

        #region UI-Logic

        /// <summary>
        /// Runs after every list change, so the empty-list text and the list itself are never
        /// visible together.
        /// </summary>
        private void ToggleControlsVisibility()
        {
            // Set No-Item-Warning visibility
            WpfUtil.SetVisibility(CollectionUtil.IsListNullOrEmpty(Items()), EmptyText);
            // Set ItemsControl visibility
            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(Items()), ItemsList);

            // Only enable up/down button when there are more then 1 commmands
            WpfUtil.EnableControls(Items().Count > 1, RemoveButton);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is cast to the row's view model; a Tag of any other type throws
            // InvalidCastException.
            var btn = (ImageButton)sender;
            RemoveCommad((CommandViewModel)btn.Tag);
        }

        private void BtnAddCommand_Click(object sender, RoutedEventArgs e)
        {
            AddCommand();
        }

        private void BtnEdit_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            EditCommand((CommandViewModel)btn.Tag);
        }

        private void BtnUpDownCommand_Click(object sender, RoutedEventArgs e)
        {
            MoveCommand();
        }

        /// <summary>
        /// Returns true only when the selector is confirmed; the current order of Items is then
        /// written back to the job through SetEntries.
        /// </summary>
        private bool MoveCommand()
        {
            var owner = Window.GetWindow(this);

            if (SelectionDialog<CommandViewModel>.ShowSelector(Items(), ResourceStrings.Get(-1182743528), null, ResourceStrings.Get(-1182733193), null, null, owner))
            {
                SetEntries(Items().Select(x => x.Command));

                return true;
            }

            return false;
        }

        private void AddCommand()
        {
            var cmd = GetNewCommand();

            // The new command is stored only if the dialog is confirmed; on cancel it is simply
            // dropped.
            if (JobEditorDialog.Show(Job(), cmd, Repository(), Labels(), true, Window.GetWindow(this)))
            {
                // The job is updated before the row is added, so job and view agree before Changed
                // fires and before the job is saved.
                AddEntry(cmd);

                var vm = new CommandViewModel(cmd);
                Items().Add(vm);

                WpfUtil.ScrollToItem(ItemsList, vm);

                ToggleControlsVisibility();

                // Command-Changed Event
                RaiseChanged();

                // The job is saved only if the repository still holds its ID; otherwise an error
                // names the job in quotes, but the local change stays applied.
                if (Repository().SpaceTasks.GetJobById(_currentTask.ID) != null)
                {
                    Repository().SpaceTasks.UpdateJob(_currentTask);
                    return;
                }

                MessageDialogs.ShowError(string.Format(ResourceStrings.Get(-1182733236), StringUtil.InDoubleQuotes(_currentTask.DisplayName)), this);
            }
        }

        private void EditCommand(CommandViewModel vm)
        {
            if (JobEditorDialog.Show(Job(), vm.Command, Repository(), Labels(), false, Window.GetWindow(this)))
            {
                // The dialog edits vm.Command in place, so the row only needs refreshing from it.
                vm.UpdateData();
                ToggleControlsVisibility();

                // Command-Changed Event
                RaiseChanged();

                if (Repository().SpaceTasks.GetJobById(_currentTask.ID) != null)
                {
                    Repository().SpaceTasks.UpdateJob(_currentTask);
                    return;
                }

                MessageDialogs.ShowError(string.Format(ResourceStrings.Get(-1182733236), StringUtil.InDoubleQuotes(_currentTask.DisplayName)), this);
            }
        }

        private void RemoveCommad(CommandViewModel vm)
        {
            // Removal has no confirmation step; the job entry goes first, then the row.
            RemoveEntry(vm.Command);
            Items().Remove(vm);

            ToggleControlsVisibility();

            // Command-Changed Event
            RaiseChanged();

            if (Repository().SpaceTasks.GetJobById(_currentTask.ID) != null)
            {
                Repository().SpaceTasks.UpdateJob(_currentTask);
                return;
            }

            MessageDialogs.ShowError(string.Format(ResourceStrings.Get(-1182733236), StringUtil.InDoubleQuotes(_currentTask.DisplayName)), this);
        }

        #endregion

        #region Sub Members

        /// <summary>
        /// Virtual so subclasses can intercept or extend notification; raising is skipped when
        /// nobody subscribes.
        /// </summary>
        protected virtual void OnChanged(EventArgs e) => Changed?.Invoke(this, e);

        protected virtual void RaiseChanged() => OnChanged(EventArgs.Empty);

        /// <summary>
        /// Returns null when ItemsSource holds any other collection type.
        /// </summary>
        public ObservableCollection<CommandViewModel> Items() => (ItemsList.ItemsSource as ObservableCollection<CommandViewModel>);
        public void Items(ObservableCollection<CommandViewModel> col)
        {
            ItemsList.ItemsSource = col;
            ToggleControlsVisibility();
        }

        public ScheduledJob Job() => _currentTask;
        public void Job(ScheduledJob job) 
        { 
            _currentTask = job;
            // A null job yields an empty list; otherwise each command gets a new view model,
            // replacing the previous collection entirely.
            System.Collections.ObjectModel.ObservableCollection<CommandViewModel> vms = _currentTask != null ? new ObservableCollection<CommandViewModel>(GetCommandsFromTask().Select(x => new CommandViewModel(x))) :
                                                                                                               new ObservableCollection<CommandViewModel>();
            Items(vms);
        }          


        protected abstract string GetTitle();
        protected abstract string GetNoItemLabel();
        protected abstract string GetCommandsListText();
        protected abstract IEnumerable<CommandBase> GetCommandsFromTask();
        protected abstract CommandBase GetNewCommand();
        protected abstract void AddEntry(CommandBase cmd);
        protected abstract void RemoveEntry(CommandBase cmd);
        protected abstract void SetEntries(IEnumerable<CommandBase> cmds);

        #endregion

    }
}
