using System;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Views;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction at design-time: Configuration window for a QlikSenseCommandRunTask
    /// </summary>
    partial class QlikSenseCommandRunTaskControl : ConnectorEditorBase
    {
        #region Constructors and Destructors

        public QlikSenseCommandRunTaskControl()
        {
            InitializeComponent();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The command which is to be edited by this control
        /// Provide a stronger type than the Command property in CommandControlBase
        /// </summary>
        public QlikSenseCommandRunTask CastedCommand
        {
            get { return (QlikSenseCommandRunTask)this.GetCommand(); }
        }

        /// <summary>
        /// Set the DataConnector in this control to a new value and pass it on to the task picker
        /// </summary>
        public override QlikServerDataConnector DataConnector
        {
            get
            {
                return base.DataConnector;
            }
            set
            {
                base.DataConnector = value;
                // The task picker gets the same connector, since LoadTasks fetches from it.
                this.ctlTask.DataConnector = value;
            }
        }

        #endregion Properties

        #region Methods

        public override void ShowProperties()
        {
            // The stored task is handed to the picker before the task list is fetched.
            this.ctlTask.SetSelectedTask(CastedCommand.Task);
            this.ctlTask.LoadTasks();
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // The comparison is between the command's task and whatever the picker currently has
            // selected. That selection is read again for the new value.
            if (!CastedCommand.Task.Equals(this.ctlTask.GetSelectedTask()))
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_TASK, CastedCommand.Task, this.ctlTask.GetSelectedTask());
            }
        }

        public override void Apply()
        {
            // The picker's selection is written back as it stands.
            CastedCommand.Task = this.ctlTask.GetSelectedTask();
        }

        /// <summary>
        /// Dispose such that modeless ctlTask can be garbage collected
        /// </summary>
        public override void Dispose()
        {
            this.ctlTask.Dispose();
        }

        /// <summary>
        /// Possibly hide controls and resize parent grids
        /// </summary>
        private void SetVisibilityOfControls()
        {
            // The label is visible only when it has text. Resize adjusts the parent grids to the
            // change.
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(lblMessage.Text), lblMessage);
            this.GetActionContainer().Resize();
        }

        #endregion Methods

        #region Control event handling

        /// <summary>
        /// Event handler for the ShowTasksSuccess event of ctlTask
        /// This helps to clean up the view by removing messages from earlier errors
        /// </summary>
        private void ctlTask_ShowTasksSuccess(object sender, System.EventArgs e)
        {
            // Empty text hides the label and clears an earlier error after a successful load.
            lblMessage.Text = String.Empty;
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Event handler for the ShowTasksError event of ctlTask
        /// This helps to clean up the view by placing the error messages in the UI rather than as pop-ups
        /// </summary>
        private void ctlTask_ShowTasksError(object sender, ExceptionEventArgs e)
        {
            // The exception is shown in the label rather than as a pop-up.
            lblMessage.ShowError(e.GetException(), null, String.Empty);
            SetVisibilityOfControls();
        }

        #endregion Control event handling
    }
}
