namespace Editors
{
    using System;
    using System.Security;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.MorphServer;
    using Morph.Resources;

    internal sealed partial class MorphServerEnableDisableTaskView : CommandPropertyPageBase
    {
        public MorphServerEnableDisableTaskView()
            : base()
        {
            InitializeComponent();

            // Set each control's command properties.
            EnableModeComboBox.SetItemsSource<MorphServerTaskEnableDisableMode>();
            AlreadyStateComboBox.SetItemsSource<MorphServerTaskAlreadyEnabledDisabledOption>();
        }

        public MorphServerCommandEnableDisableTask GetCommand()
        {
            return (MorphServerCommandEnableDisableTask)GetCommandObject();
        }

        /// <summary>
        /// Display the given command's properties onto this command's controls.
        /// </summary>
        public override void ShowProperties()
        {
            // Display the properties from the Command property onto the controls.
            TaskSelectorControl.SetMetaDataset(GetMetaDataset());
            // The meta dataset is set before the task, so the selector has it when the task is
            // shown; the task is a clone so edits stay off the command until Apply.
            TaskSelectorControl.SetTask(GetCommand().Task.Clone());

            Mode = GetCommand().Mode;
            ModeAlreadyTask = GetCommand().TaskAlreadyEnabledDisabledOption;

            // Update Ui based on index changed.
            UpdateMode_Ui();
        }

        public override void GetPropertyChanges(ChangeTracker collector)
        {
            // Compare the Command properties to the property values of our controls.
            // Add any changes to the changeCollector so that the calling code can Undo these changes later.
            if (!GetCommand().Task.Equals(TaskSelectorControl.GetTask()))
            {
                // The task is compared by Equals and recorded with its old and new values so the
                // change can be undone.
                collector.AddPropertyChange(GetCommand(), "Task", GetCommand().Task, TaskSelectorControl.GetTask());
            }

            // Compare the Command properties to the property values of our controls.
            // Add any changes to the changeCollector so that the calling code can Undo these changes later.
            if (Mode != GetCommand().Mode)
            {
                collector.AddPropertyChange(GetCommand(), "Mode", GetCommand().Mode, Mode);
            }

            // Compare the Command properties to the property values of our controls.
            // Add any changes to the changeCollector so that the calling code can Undo these changes later.
            if (ModeAlreadyTask != GetCommand().TaskAlreadyEnabledDisabledOption)
            {
                collector.AddPropertyChange(GetCommand(), "TaskAlreadyEnabledDisabledOption", GetCommand().TaskAlreadyEnabledDisabledOption, ModeAlreadyTask);
            }
        }

        public override void Apply()
        {
            // Upon closing the properties pane the first thing the PropertyManager does is call Apply on the property panes being closed.
            // We then take the properties from the property controls and set them onto the Command.
            GetCommand().Task = TaskSelectorControl.GetTask();
            GetCommand().Mode = Mode;
            GetCommand().TaskAlreadyEnabledDisabledOption = ModeAlreadyTask;
        }

        /// <summary>
        /// Validate the selected task.
        /// </summary>
        public override bool Validate()
        {
            return TaskSelectorControl.ValidateInput(null, null);
        }

        private void TaskSelector_ExplorerEvent(object sender, EventArgs e)
        {
            DescriptionBox.Text = string.Empty;
            UpdateMode_Ui();
        }

        private void TaskSelector_ControlException(object sender, StringEventArgs e)
        {
            DescriptionBox.Text = e.Value;
            UpdateMode_Ui();
        }

        private void TaskSelector_TaskCountChanged(object sender, StringEventArgs e)
        {
            UpdateMode_Ui();
        }

        /// <summary>
        /// Pass in a proper session to get a list of available task to peruse.
        /// </summary>
        public override void SetServerSession(IPooledSession session)
        {
            TaskSelectorControl.SetSession(session);
        }

        public override bool RequiresConnection
        {
            get
            {
                // This page needs a server session, which SetServerSession passes to the task
                // selector.
                return true;
            }
        }

        /// <summary>
        /// Cancel any loading still in progress.
        /// </summary>
        public override void Dispose()
        {
            // Disposing only cancels a task load still running in the selector; nothing else is
            // released here.
            TaskSelectorControl.CancelLoading();
        }

        /// <summary>
        /// Show the message only when there is one and update the mode header.
        /// </summary>
        private void UpdateMode_Ui()
        {
            // The message box takes space only while it has text, so explorer events clear it and
            // control exceptions fill it.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(DescriptionBox.Text), DescriptionBox);

            // The header follows the selected mode: EnableTask shows the enable text, and every
            // other mode shows the disable text.
            StatusTextBlock.Text = RS.CM_EnableDisableTask_Mode_Header + (Mode == MorphServerTaskEnableDisableMode.EnableTask ? RS.Common_Enable : RS.Common_Disable);

            // Refresh upwards.
            Container.Resize();
        }

        private MorphServerTaskEnableDisableMode Mode
        {
            get
            {
                // The index is cast straight to the enum, so item order must match the enum's
                // declared values starting at 0.
                return (MorphServerTaskEnableDisableMode)EnableModeComboBox.SelectedIndex;
            }
            set
            {
                EnableModeComboBox.SelectedIndex = (int)value;
            }
        }

        private MorphServerTaskAlreadyEnabledDisabledOption ModeAlreadyTask
        {
            get
            {
                // Same index-to-enum rule for the already-enabled or disabled option.
                return (MorphServerTaskAlreadyEnabledDisabledOption)AlreadyStateComboBox.SelectedIndex;
            }
            set
            {
                AlreadyStateComboBox.SelectedIndex = (int)value;
            }
        }
    }
}
