/*
 * Edits the API key, model name and base URL of an Azure OpenAI data connector through a password
 * box and two text boxes. ShowProperties copies the connector's values into the controls, Validate
 * checks them, and Apply writes them back through ApplyTo. Test validates the input, copies it
 * onto a new connector and asks an OpenAiLlmDriver to check the connection. While the check runs,
 * a blocking dialog is shown that shares the test's cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for AzureOpenAiDataConnectorControl.xaml
    /// </summary>
    internal partial class AzureOpenAiDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AzureOpenAiDataConnectorControl()
        {
            this.InitializeComponent();
        }

        #region Private Properties

        /// <summary>
        /// Casted data connector.
        /// </summary>
        private AzureOpenAiDataConnector? CastedDataConnector =>
            base.DataConnector as AzureOpenAiDataConnector;
        #endregion
        #region Public Overriding Methods

        /// <summary>
        /// Whether connector can be tested.
        /// </summary>
        public override bool CanTest => true;

        /// <summary>
        /// Loads properties to controls.
        /// </summary>
        public override void ShowProperties()
        {
            // CastedDataConnector is null when there is no connector or it is of another type, and
            // then the controls keep whatever they already show.
            if (this.CastedDataConnector != null)
            {
                this.ApiKey = this.CastedDataConnector.ApiKey;
                this.ModelName = this.CastedDataConnector.ModelName;
                this.BaseUrl = this.CastedDataConnector.BaseUrl;
            }
        }

        /// <summary>
        /// Validates data.
        /// </summary>
        public override bool Validate()
        {
            // The first failing check returns false, so later fields are only checked once the
            // earlier ones pass.
            if (!this.txtBaseUrl.ValidateInput(ResourceStrings.ResolveString(548597891), false, null, false))
            {
                return false;
            }

            if (!ValidationHelper.ValidatePasswordBox(this.pwdApiKey, ResourceStrings.ResolveString(548597940), null))
            {
                return false;
            }

            if (!this.txtModelName.ValidateInput(ResourceStrings.ResolveString(548597926), false, null, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies new values to data connector.
        /// </summary>
        public override void Apply()
        {
            // ApplyTo ignores null, so Apply changes nothing when the edited connector is not an
            // AzureOpenAiDataConnector.
            this.ApplyTo(this.CastedDataConnector);
        }
        #endregion

        /// <summary>
        /// Applies OpenAI configuration to provided connector.
        /// </summary>
        private void ApplyTo(AzureOpenAiDataConnector? dataConnector)
        {
            if (dataConnector != null)
            {
                dataConnector.ApiKey = this.ApiKey;
                dataConnector.ModelName = this.ModelName;
                dataConnector.BaseUrl = this.BaseUrl;
            }
        }

        /// <summary>
        /// Test event handler.
        /// </summary>
        public override async Task Test()
        {
            if (!this.Validate())
            {
                return;
            }
            // Nothing else in this method cancels cts, so the cancellation catch only applies
            // after cancellation through the blocking dialog that receives it. An
            // OperationCanceledException from any other source goes to the general handler, which
            // logs it and shows the failure dialog. Both handlers close the blocking dialog.
            CancellationTokenSource cts = new CancellationTokenSource();
            try
            {
                // A new connector carries the current, possibly unsaved, values so the test does
                // not change the connector being edited.
                AzureOpenAiDataConnector config = new AzureOpenAiDataConnector();
                this.ApplyTo(config);

                DialogLauncher.ShowBlockingDialog(this.Localize(ResourceStrings.ResolveString(548601556)), cts, this.GetOwnerWindow(), 200);

                // The using block disposes the driver after the check, whether it completes or
                // throws.
                using (var oa = new Morph.DataDrivers.OpenAi.OpenAiLlmDriver(config))
                {
                    await oa.CheckConnection(cts.Token);
                }

                // The blocking dialog is closed before the success message appears.
                DialogLauncher.OnDialogClosed();
                MessageDialogs.ShowInformation(this.Localize(Message.DataConnector_TestConfigurationSucceeded), this);
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested) { DialogLauncher.OnDialogClosed(); }
            catch (Exception ex) { Loggers.Ui.Error(ex, ResourceStrings.ResolveString(548601498)); DialogLauncher.OnDialogClosed(); ExceptionDialog.ShowException(ex, Message.DataConnector_TestConfigurationFailed, Window.GetWindow(this)); }
        }

        #region Private Properties

        /// <summary>
        /// Gets or sets API key.
        /// </summary>
        private string ApiKey
        {
            get
            {
                // The password is returned as typed, without the trimming applied to the model
                // name and base URL.
                return this.pwdApiKey.Password;
            }
            set
            {
                this.pwdApiKey.Password = value;
            }
        }

        /// <summary>
        /// Gets or sets model name.
        /// </summary>
        private string ModelName
        {
            get
            {
                // Trimmed, so for example " abc " is stored as "abc".
                return this.txtModelName.Text.Trim();
            }
            set
            {
                this.txtModelName.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets base URL.
        /// </summary>
        private string BaseUrl
        {
            get
            {
                // Trimmed like ModelName, so surrounding spaces never reach the connector or the
                // connection test.
                return this.txtBaseUrl.Text.Trim();
            }
            set
            {
                this.txtBaseUrl.Text = value;
            }
        }
        #endregion
    }
}
