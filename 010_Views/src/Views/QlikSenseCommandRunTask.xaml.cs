/*
 * Edits a Qlik Sense run-task command through a task picker: loading selects the command's stored
 * task, validation logs a change when the picked task differs, and saving writes the picked task
 * back once one is selected. Picker load events clear or show an error message and resize the
 * hosting processor.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class CommandRunTaskEditor
    {
        public CommandRunTaskEditor() => this.InitializeComponent();

        public QlikSenseCommandRunTask GetCommandRunTask() => (QlikSenseCommandRunTask) GetCommand();

        public override void LoadFromTask()
        {
            TaskPicker.SelectTask (GetCommandRunTask().Task);
            TaskPicker.Reload();
        }

        public override void Validate (ChangeRecorder e)
        {
            // An unchanged selection returns early so no change is recorded.
            if (GetCommandRunTask().Task.Equals(TaskPicker.GetSelectedTask()))
                return;
            e.LogCommandValue (GetCommandRunTask(), "Task", GetCommandRunTask().Task, TaskPicker.GetSelectedTask());
        }

        public override void SaveToTask() => GetCommandRunTask().Task = TaskPicker.GetSelectedTask();

        public override bool CanSave()
        {
            if (!TaskPicker.IsValueSelected ("Task"))
                return false;
            return true;
        }

        public override void Dispose() => TaskPicker.Dispose();

        public override QlikServerDataConnector DataConnector
        {
            get => base.DataConnector;
            set
            {
                base.DataConnector = value;
                // Forwarded so the picker lists tasks from the connector the command uses.
                TaskPicker.SetDataConnector (value);
            }
        }

        private void UpdateVisibility()
        {
            // The message block shows only while it has text, so clearing it when a load starts
            // hides it.
            WpfUtil.SetVisibility (!string.IsNullOrEmpty (MessageBlock.Text), MessageBlock);
            FindProcessor().AutoSize();
        }

        private void TaskPicker_LoadStarted (object sender, System.EventArgs e) { MessageBlock.Text = string.Empty; this.UpdateVisibility(); }

        private void TaskPicker_LoadFailed (object sender, ErrorEventArgs e) { MessageBlock.ShowError (e.Exception, null); this.UpdateVisibility(); }
    }
}
