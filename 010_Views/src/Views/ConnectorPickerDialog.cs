namespace Views
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;

    #endregion

    /// <summary>
    /// Dialog for picking a data connector.
    /// </summary>
    internal sealed partial class ConnectorPickerDialog : DialogWindowBase
    {
        #region Fields

        /// <summary>
        /// Raised when a connector has been picked.
        /// </summary>
        private static event EventHandler Changed;

        /// <summary>
        /// The selected connector.
        /// </summary>
        private DataConnectorBase selectedConnector;

        /// <summary>
        /// Whether the dialog is read only.
        /// </summary>
        private bool readOnly;

        /// <summary>
        /// The connectors to choose from.
        /// </summary>
        private List<ConnectorTemplate> items;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorPickerDialog"/> class.
        /// </summary>
        public ConnectorPickerDialog()
        {
            // Builds the template parts. This must run before anything reads connectorSelector.
            this.InitializeComponent();
            // The items are passed to the selector only on Loaded. SetItems must therefore be
            // called before the dialog is shown, as ShowPicker does.
            this.Loaded += (sender, e) =>
                {
                    WpfUtil.RemoveWindowMinimizeButton(this);
                    WpfUtil.RemoveWindowMaximizeButton(this);
                    this.connectorSelector.SetDescriptors(this.GetItems());
                };
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the selected connector.
        /// </summary>
        public DataConnectorBase GetSelectedConnector()
        {
            return this.selectedConnector;
        }

        /// <summary>
        /// Sets the selected connector.
        /// </summary>
        public void SetSelectedConnector(DataConnectorBase connector)
        {
            this.selectedConnector = connector;
        }

        /// <summary>
        /// Gets whether the dialog is read only.
        /// </summary>
        public bool GetReadOnly()
        {
            return this.readOnly;
        }

        /// <summary>
        /// Sets whether the dialog is read only.
        /// </summary>
        public void SetReadOnly(bool value)
        {
            this.readOnly = value;
        }

        /// <summary>
        /// Gets the connectors to choose from.
        /// </summary>
        public List<ConnectorTemplate> GetItems()
        {
            return this.items;
        }

        /// <summary>
        /// Sets the connectors to choose from.
        /// </summary>
        public void SetItems(List<ConnectorTemplate> value)
        {
            this.items = value;
        }

        /// <summary>
        /// Shows the dialog and returns the picked connector, or null.
        /// </summary>
        /// <param name="connectors">
        /// The connectors to choose from.
        /// </param>
        /// <param name="readOnly">
        /// Whether the dialog is read only.
        /// </param>
        /// <param name="owner">
        /// The owner window.
        /// </param>
        public static DataConnectorBase ShowPicker(List<ConnectorTemplate> connectors, bool readOnly, Window owner)
        {
            ConnectorPickerDialog dialog = new ConnectorPickerDialog();
            dialog.SetItems(connectors);
            dialog.SetReadOnly(readOnly);
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            if (dialog.ShowDialog() == true)
            {
                // Raised only on an accepted dialog, with the dialog as sender. It fires before
                // the picked connector is returned to the caller.
                RaiseChanged(dialog, EventArgs.Empty);
                return dialog.GetSelectedConnector();
            }

            return null;
        }

        /// <summary>
        /// Adds a handler that is called when a connector has been picked.
        /// </summary>
        public static void AddChangedHandler(EventHandler handler)
        {
            // The event is static, so a handler stays attached across all dialog instances until
            // RemoveChangedHandler is called.
            Changed += handler;
        }

        /// <summary>
        /// Removes a handler added by <see cref="AddChangedHandler"/>.
        /// </summary>
        public static void RemoveChangedHandler(EventHandler handler)
        {
            Changed -= handler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the changed event.
        /// </summary>
        protected static void RaiseChanged(object sender, EventArgs e)
        {
            // Copies the delegate so that a handler removed during this call cannot leave a null
            // to invoke.
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// The init.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Turns off size-to-content after base initialization, so the window keeps a fixed,
            // user-resizable size.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Occurs when a connector has been selected.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="ObjectEventArgs"/> instance containing the event data.
        /// </param>
        private void OnConnectorSelected(object sender, ObjectEventArgs e)
        {
            // The selector's payload is cast directly, so ItemSelected must only carry
            // DataConnectorBase objects.
            this.SetSelectedConnector((DataConnectorBase)e.Object);
            // Connectors of this class also get a backup connector created under the same name
            // before the dialog closes.
            if (this.GetSelectedConnector().Class == ResourceStrings.Lookup(1419644558))
            {
                AppServices.GetBackupService().CreateBackupConnector(this.GetSelectedConnector().Name);
            }

            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Reports an error raised by the connector selector.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The error data.
        /// </param>
        private void OnSelectorError(object sender, ErrorEventArgs e)
        {
            this.ReportError(e.GetException(), e.GetMessage());
        }

        #endregion
    }
}
