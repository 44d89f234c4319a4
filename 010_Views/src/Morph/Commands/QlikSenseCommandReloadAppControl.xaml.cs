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
    /// Interaction at design-time: Configuration window for a QlikSenseCommandReloadApp
    /// </summary>
    partial class QlikSenseCommandReloadAppControl : ConnectorEditorBase
    {
        #region Constructors and Destructors

        public QlikSenseCommandReloadAppControl()
        {
            InitializeComponent();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The command which is to be edited by this control
        /// Provide a stronger type than the Command property in CommandControlBase
        /// </summary>
        public QlikSenseCommandReloadApp CastedCommand
        {
            // The cast throws InvalidCastException if the panel is given a command of another
            // type.
            get { return (QlikSenseCommandReloadApp)this.GetCommand(); }
        }

        /// <summary>
        /// Set the DataConnector in this control to a new value
        /// </summary>
        public override QlikServerDataConnector DataConnector
        {
            get
            {
                return base.DataConnector;
            }
            set
            {
                // Nothing here depends on the connector, so the setter only stores it.
                base.DataConnector = value;
            }
        }

        #endregion Properties

        #region Methods

        public override void ShowProperties()
        {
            // PartialReload is the only setting this panel edits.
            this.PartialReload = CastedCommand.PartialReload;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Old and new values go into propertyChanges so that the edit can be undone.
            if (CastedCommand.PartialReload != this.PartialReload)
            {
                propertyChanges.AddItem(CastedCommand, Constants.XML_ATTRIBUTE_PARTIALRELOAD, CastedCommand.PartialReload, this.PartialReload);
            }
        }

        public override void Apply()
        {
            CastedCommand.PartialReload = this.PartialReload;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Possibly hide controls and resize parent grids
        /// </summary>
        private void SetVisibilityOfControls()
        {
            // The message label takes space only when it has text. Resize then lets the parent
            // grids shrink or grow to match.
            WpfUtil.SetVisibility(!String.IsNullOrEmpty(lblMessage.Text), lblMessage);
            this.GetActionContainer().Resize();
        }

        #endregion Methods

        #region Option properties

        public bool PartialReload
        {
            // IsChecked.Value throws if the checkbox is ever left indeterminate (null).
            get { return this.chkPartialReload.IsChecked.Value; }
            set { this.chkPartialReload.IsChecked = value; }
        }

        #endregion Option properties

        #region Ctl event handling

        /// <summary>
        /// Event handler for the ShowTasksSuccess event of ctlTask
        /// This helps to clean up the view by removing messages from earlier errors
        /// </summary>
        private void ctlTask_ShowTasksSuccess(object sender, EventArgs e)
        {
            // An empty text hides the label, so an earlier error disappears once tasks load.
            lblMessage.Text = String.Empty;
            SetVisibilityOfControls();
        }

        /// <summary>
        /// Event handler for the ShowTasksError event of ctlTask
        /// This helps to clean up the view by placing the error messages in the UI rather than as pop-ups
        /// </summary>
        private void ctlTask_ShowTasksError(object sender, StringEventArgs e)
        {
            // The error string is shown as it stands. A null or empty value hides the label.
            lblMessage.Text = e.Value;
            SetVisibilityOfControls();
        }

        #endregion Ctl event handling
    }
}
