/*
 * Edits the API key and model name of a ChatGptDataConnector, copying them into the form in
 * ShowProperties and back in Apply. Picking a model and testing both copy the form into a fresh
 * connector, so the edited connector changes only on Apply. Each opens an OpenAiLlmDriver under a
 * cancellable blocking dialog that is closed on every exit path before any picker or message
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.OpenAi;
using Views;

namespace Morph.DataConnectors
{
	internal partial class ChatGptDataConnectorControl : DataConnectorEditor
	{
		public ChatGptDataConnectorControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null when the base DataConnector is not a ChatGptDataConnector; ShowProperties and Apply
		/// then leave everything untouched.
		/// </summary>
		private ChatGptDataConnector CastedDataConnector
		{
			get { return DataConnector as ChatGptDataConnector; }
		}

		public override bool CanTest { get { return true; } }

		public override void ShowProperties()
		{
			if (CastedDataConnector != null) {
				ApiKey = CastedDataConnector.ApiKey;
				ModelName = CastedDataConnector.ModelName;
			}
		}

		public override bool Validate()
		{
			if (!ValidationHelper.ValidatePasswordBox(pwdApiKey, Catalog.PleaseEnterYour(Catalog.AuthenticationKey), null)) return false;
			if (!txtModelName.ValidateInput(ResourceStrings.ResolveString(548599077), false, null, false)) return false;
			return true;
		}

		public override void Apply()
		{
			ApplyTo(CastedDataConnector);
		}

		/// <summary>
		/// Shared by Apply and by the model picker and test, which pass a throwaway connector built
		/// from the current form values.
		/// </summary>
		private void ApplyTo(ChatGptDataConnector dataConnector)
		{
			if (dataConnector != null) {
				dataConnector.ApiKey = ApiKey;
				dataConnector.ModelName = ModelName;
			}
		}

		private async void btnModelPicker_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!Validate()) return;
			try {
				ChatGptDataConnector dataConnector = new ChatGptDataConnector();
				ApplyTo(dataConnector);
				CancellationTokenSource cts = new CancellationTokenSource();
				// The token source given to the dialog lets it cancel the driver call below, which
				// then ends in the OperationCanceledException handler.
				DialogLauncher.ShowBlockingDialog(Localize("Getting list of Models.."), cts, GetOwnerWindow(), 200);
				using (OpenAiLlmDriver driver = new OpenAiLlmDriver(dataConnector)) {
					List<string> items = await driver.GetAvailableModels(cts.Token);
					object selectedItem = string.Empty;
					// Closed here before the picker is shown; a cancelled or failed call closes it
					// in the catch blocks instead.
					DialogLauncher.OnDialogClosed();
					if (SelectFromItemsWindow.ShowPicker(items, ref selectedItem, null, "Select Model", System.Windows.Window.GetWindow(this))) {
						ModelName = selectedItem.ToString();
					}
				}
			} catch (OperationCanceledException) {
				DialogLauncher.OnDialogClosed();
			} catch (Exception ex) {
				Loggers.Ui.Error(ex, "OpenAI: Error getting models");
				DialogLauncher.OnDialogClosed();
				ExceptionDialog.ShowException(ex, "Error getting models from API", System.Windows.Window.GetWindow(this));
			}
		}

		public override async Task Test()
		{
			if (!Validate()) return;
			CancellationTokenSource cts = new CancellationTokenSource();
			try {
				ChatGptDataConnector dataConnector = new ChatGptDataConnector();
				ApplyTo(dataConnector);
				DialogLauncher.ShowBlockingDialog(Localize("Testing connection.."), cts, GetOwnerWindow(), 200);
				using (OpenAiLlmDriver driver = new OpenAiLlmDriver(dataConnector)) {
					await driver.CheckConnection(cts.Token);
				}
				DialogLauncher.OnDialogClosed();
				MessageDialogs.ShowInformation(Localize("Cool"), this);
			} catch (OperationCanceledException) when (cts.IsCancellationRequested) {
				DialogLauncher.OnDialogClosed();
			} catch (Exception ex) {
				Loggers.Ui.Error(ex, "OpenAI: Error validating connection");
				DialogLauncher.OnDialogClosed();
				ExceptionDialog.ShowException(ex, "Error connecting to API", System.Windows.Window.GetWindow(this));
			}
		}

		private string ApiKey
		{
			get { return pwdApiKey.Password; }
			set { pwdApiKey.Password = value; }
		}

		private string ModelName
		{
			// Trimmed on read, so " model-a " is stored as "model-a"; the API key is not trimmed.
			get { return txtModelName.Text.Trim(); }
			set { txtModelName.Text = value; }
		}
	}
}
