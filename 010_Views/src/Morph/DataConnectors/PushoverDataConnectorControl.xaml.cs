/*
 * Edits the API key of a Pushover data connector and sends test messages through it.
 * ShowProperties copies the connector's custom key into the password box. Validate checks that
 * box, and Apply writes it back. Test validates the form, asks for a recipient, then sends through
 * a PushoverDriver built on a fresh connector, so the edited connector is untouched until Apply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.Pushover;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for PushoverDataConnectorControl.xaml
    /// </summary>
    internal partial class PushoverDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// Passed by ref to the recipient dialog, so the value entered is kept here and offered
        /// again on the next test.
        /// </summary>
        private string _testRecipientId;

        /// <summary>
        /// Initializes a new instance of the <see cref="PushoverDataConnectorControl"/> class.
        /// </summary>
        public PushoverDataConnectorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when no connector is set or it is not a PushoverDataConnector, so each caller
        /// checks for null before use.
        /// </summary>
        private PushoverDataConnector CastedDataConnector
        {
            get
            {
                return this.DataConnector as PushoverDataConnector;
            }
        }

        public override bool CanTest
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Shows the properties.
        /// </summary>
        public override void ShowProperties()
        {
            if (null != this.CastedDataConnector)
            {
                // The custom key is loaded whether or not it is currently in use.
                this.ApiKey = this.CastedDataConnector.CustomApiKey;
            }
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override bool Validate()
        {
            if (!ValidationHelper.ValidatePasswordBox(pwdApiKey, "API key", null))
                return false;

            return true;
        }

        /// <summary>
        /// Applies the properties.
        /// </summary>
        public override void Apply()
        {
            this.ApplyTo(this.CastedDataConnector);
        }

        private void ApplyTo(PushoverDataConnector dataConnector)
        {
            if (null != dataConnector)
            {
                dataConnector.CustomApiKey = this.ApiKey;
                // Applying any key always switches the connector to the custom key.
                dataConnector.UseCustomApiKey = true;
            }
        }

        /// <summary>
        /// Sends a test message through this connector.
        /// </summary>
        public override async Task Test()
        {
            if (!this.Validate()) return;

            CancellationTokenSource cts = null;
            try
            {
                // Cancelling the dialog or entering only whitespace ends the test without sending.
                if (!InputDialog.ShowDialog(ref this._testRecipientId, this.Localize("Test Recipient"), 0, true, false,
                    this.Localize("Morph will send this test message"), this.Localize("Enter the recipient's User Key to test with"),
                    Window.GetWindow(this)) ||
                    string.IsNullOrWhiteSpace(this._testRecipientId))
                    return;

                // A throwaway connector carries the unapplied form values into the driver.
                PushoverDataConnector dataConnector = new PushoverDataConnector();
                this.ApplyTo(dataConnector);

                // The token source goes to the blocking dialog, and a cancellation raised through
                // it is swallowed by the filtered catch below.
                cts = new CancellationTokenSource();
                DialogLauncher.ShowBlockingDialog(this.Localize("Sending Test Message…"), cts, this.GetOwnerWindow(), 200);
                using (PushoverDriver driver = new PushoverDriver(dataConnector))
                    await driver.Test(this._testRecipientId, cts.Token);
                // The blocking dialog is closed before the result is shown, on the success path
                // and on the error path alike.
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(this.Localize("Test Message Sent"), this);
            }
            catch (OperationCanceledException) when (cts != null && cts.IsCancellationRequested) { }
            catch (Exception exc)
            {
                Loggers.Connectors.Error(exc, "Could not test Pushover connector");
                DialogLauncher.OnDialogClosed();
                ExceptionDialog.ShowException(exc, "Pushover test failure", Window.GetWindow(this));
            }
        }

        private string ApiKey
        {
            // The key lives only in the password box, with no separate backing field.
            get { return this.pwdApiKey.Password; }
            set { this.pwdApiKey.Password = value; }
        }
    }
}
