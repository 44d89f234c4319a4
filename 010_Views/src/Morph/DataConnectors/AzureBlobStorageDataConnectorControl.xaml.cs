/*
 * Edits the settings of an Azure Blob Storage data connector in a WPF control. ShowProperties
 * copies the connector's values into the UI fields, Apply writes them back through ApplyTo, and
 * Validate checks them for the selected authentication type. Interactive MSAL mode needs an
 * Authorize step, which stores a token on the connector and in its mutable state; after that the
 * container picker and Test work, and Reset revokes the token. Container SAS mode needs only a
 * URL. Test, Authorize and the picker share one CancellationTokenSource, and
 * SetAvailabilityOfControls plus ShowStatus are rerun whenever authorization state changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.Auth;
using Views;

namespace Morph.DataConnectors;

internal partial class AzureBlobStorageDataConnectorControl
{
	/// <summary>
	/// Shared by Test, Authorize and the container picker, and replaced each time one of them
	/// starts. The previous source is cancelled first, so Cancel only reaches the newest operation.
	/// </summary>
	private CancellationTokenSource _cts;

	// -- Initialize

	public AzureBlobStorageDataConnectorControl() => InitializeComponent();

	#region Identity & capabilities

	/// <summary>
	/// Null when DataConnector is some other connector type. ShowProperties, ApplyTo, Test and the
	/// picker return early in that case.
	/// </summary>
	private CSContracts.DataConnectors.AzureBlobStorageDataConnector CastedDataConnector => DataConnector as CSContracts.DataConnectors.AzureBlobStorageDataConnector;

	/// <summary>
	/// A SAS URL can be tested at once, while MSAL mode is testable only once the connector reports
	/// WasAuthorized.
	/// </summary>
	public override bool CanTest => (CastedDataConnector != null && CastedDataConnector.WasAuthorized) ||
	                                AuthenticationType == AzureBlobStorageAuthenticationType.ContainerSas;

	#endregion

	#region IDataConnectorControl

	public override void ShowProperties()
	{
		if (CastedDataConnector == null)
		{
			return;
		}

		AuthenticationType = CastedDataConnector.AuthenticationType;
		SasUrl = CastedDataConnector.SasUrl;

		// The client id is loaded into the text box only for a non-default id. ApplyTo writes a
		// fixed placeholder back when the box is unchecked.
		UseCustomClientId = !CastedDataConnector.IsDefaultClientId;
		if (UseCustomClientId)
		{
			ClientId = CastedDataConnector.ClientId;
		}

		UseHierarchicalNamespace = CastedDataConnector.UseHierarchicalNamespace;
		Tenant = CastedDataConnector.Tenant;

		DefaultContainer = CastedDataConnector.DefaultPartition;
		AccountName = CastedDataConnector.AccountName;

		// Visibility and status depend on the authentication type and checkbox set just above, so
		// these calls must come after them.
		SetAvailabilityOfControls();
		ShowStatus();
	}

	public override bool Validate()
	{
		if (UseCustomClientId)
		{
			if (!txtClientId.ValidateInput("must_not_be_empty", false, SelectOptionsTab, false))
			{
				return false;
			}

			// A non-empty client id must also parse as a GUID. The options tab is selected before
			// focusing the box so the box is on screen.
			if (!Guid.TryParse(ClientId, out _))
			{
				SelectOptionsTab();
				txtClientId.Focus();
				MessageDialogs.ShowError(Localize("is_not_a_valid_guid"), this);
				return false;
			}
		}

		if (AuthenticationType == AzureBlobStorageAuthenticationType.InteractiveMsal)
		{
			if (!txtAccountName.ValidateInput("must_not_be_empty", false, null, false))
			{
				return false;
			}
		}
		else if (AuthenticationType == AzureBlobStorageAuthenticationType.ContainerSas)
		{
			if (!ValidationHelper.ValidatePasswordBox(pwdSasUrl, "must_not_be_empty", null))
			{
				return false;
			}

			// Non-empty is not enough; the value must pass IsHttpUrl.
			if (!IsHttpUrl(pwdSasUrl.Password))
			{
				MessageDialogs.ShowError(Localize("invalid_http_url"), this);
				return false;
			}
		}

		return true;
	}

	private bool IsHttpUrl(string url)
	{
		if (string.IsNullOrWhiteSpace(url)) return false;
		url = url.Trim();
		if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
		{
			if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
			{
				return !string.IsNullOrWhiteSpace(uri.Host);
			}
		}
		return false;
	}

	public override void Apply() => ApplyTo(CastedDataConnector);

	public override void Cancel() => _cts?.Cancel();

	#endregion
	#region Internal helpers

	private void ApplyTo(CSContracts.DataConnectors.AzureBlobStorageDataConnector dataConnector)
	{
		if (dataConnector == null)
		{
			return;
		}

		dataConnector.AuthenticationType = AuthenticationType;
		dataConnector.SasUrl = SasUrl;

		// When the custom client id box is unchecked, the typed id is discarded and this
		// placeholder string is stored instead.
		dataConnector.ClientId = UseCustomClientId ? ClientId : "YOUR_AZURE_APPLICATION_ID";
		dataConnector.Tenant = Tenant;

		dataConnector.AccountName = AccountName;
		dataConnector.DefaultPartition = DefaultContainer?.Trim();
		dataConnector.UseHierarchicalNamespace = UseHierarchicalNamespace;
	}

	public override async Task Test()
	{
		if (!Validate())
		{
			return;
		}

		if (CastedDataConnector == null)
		{
			return;
		}

		// The test runs against a fresh connector built from the current inputs, which may not be
		// applied yet, so testing leaves the edited connector untouched.
		var dc = new CSContracts.DataConnectors.AzureBlobStorageDataConnector();

		ApplyTo(dc);
		if (AuthenticationType == AzureBlobStorageAuthenticationType.InteractiveMsal)
		{
			// ApplyTo does not copy the token, so it is taken from the edited connector; the
			// authorization check below runs on this copy.
			dc.MsalString = CastedDataConnector.MsalString;
		}
		if (!dc.WasAuthorized && AuthenticationType == AzureBlobStorageAuthenticationType.InteractiveMsal)
		{
			MessageDialogs.ShowError(Localize("not_authorized_yet"), this);
			return;
		}

		// Cancels any running operation before this test gets its own token source.
		Cancel();
		_cts = new CancellationTokenSource();

		// The busy dialog receives the token source so the wait can be cancelled from it.
		DialogLauncher.ShowBlockingDialog(Localize("test_blob_storage_connection_busy_title"), _cts, GetOwnerWindow(), 200);

		try
		{
			using (var driver = new AzureBlobStorageDriver(dc, Global.FileSessionPool, DefaultContainer))
			{
				await driver.Test(_cts.Token);
			}
			DialogLauncher.OnDialogClosed();
			MessageDialogs.ShowInformation(Localize("test_blob_storage_connection_success"), this);
		}
		catch (OperationCanceledException) when (_cts.IsCancellationRequested)
		{
			// ignore
		}
		catch (Exception exc)
		{
			// Failures are logged, and the busy dialog is closed before the error dialog is shown.
			Loggers.Connectors.Error(exc, "Could not test Azure Blob Storage connection");
			DialogLauncher.OnDialogClosed();
			ExceptionDialog.ShowException(exc, "test_blob_storage_connection_failure", Window.GetWindow(this));
		}
	}

	/// <summary>
	/// Declared async void so the click handler can call it, which means every exception has to be
	/// caught here.
	/// </summary>
	private async void Authorize()
	{
		if (!Validate())
		{
			return;
		}

		try
		{
			Cancel();
			_cts = new CancellationTokenSource();

			ApplyTo(CastedDataConnector); // make sure authorization attempt takes most recent input
			// Starts interactive sign-in using the connector's client id, tenant and scopes. The
			// shared token source lets Cancel abort the wait.
			var authenticationResult = await AzureBlobStorageAuthenticator.AuthenticateInteractiveAsync(new()
			{
				ClientId = CastedDataConnector.ClientId,
				Tenant = CastedDataConnector.Tenant,
				Scopes = CastedDataConnector.Scopes
			}, WpfAzureInteractiveAuthFeature.Instance, _cts.Token);
			CastedDataConnector.MsalString = authenticationResult.MsalString;
			CastedDataConnector.IssueDate = authenticationResult.IssueDate;
			// The token and issue date go both onto the connector and into its mutable state,
			// which ShowStatus later reloads through GetMutableStateAsync.
			await CastedDataConnector.SetMutableStateAsync(new MsalMutableState()
			{
				MsalString = authenticationResult.MsalString,
				IssueDate = authenticationResult.IssueDate
			}, _cts.Token);
			CastedDataConnector.UserPrincipalName = authenticationResult.UserPrincipalName;

			// Tells the host that the connector was modified.
			OnChanged(EventArgs.Empty);
		}
		catch (OperationCanceledException)
		{
			// ignore
		}
		catch (Exception exc)
		{
			ExceptionDialog.ShowException(exc, "managed_identity_authentication_error", Window.GetWindow(this));
		}
		finally
		{
			// Refreshes controls and status whether sign-in succeeded, failed or was cancelled.
			SetAvailabilityOfControls();
			ShowStatus();
		}

	}

	private async void Reset()
	{
		try
		{
			Cancel();
			// The token is revoked before the connector is cleared. If revocation throws,
			// CastedDataConnector.Reset is skipped and only the error is shown.
			await AzureBlobStorageAuthenticator.RevokeTokenAsync(CastedDataConnector);
			CastedDataConnector.Reset();

			OnChanged(EventArgs.Empty);
		}
		catch (Exception exc)
		{
			ExceptionDialog.ShowException(exc, "managed_identity_revoke_error", Window.GetWindow(this));
		}
		finally
		{
			SetAvailabilityOfControls();
			ShowStatus();
		}
	}

	/// <summary>
	/// MSAL mode shows the account, container, status and custom-id controls; SAS mode shows only
	/// the URL box. The client id box is editable only while no token exists and a custom id is
	/// chosen.
	/// </summary>
	private void SetAvailabilityOfControls()
	{
		WpfUtil.SetVisibility(AuthenticationType == AzureBlobStorageAuthenticationType.InteractiveMsal,
			tbAccountName, txtAccountName, tbDefaultContainer, txtDefaultContainer, btnPickContainer, bdrStatus, chkUseCustomClientId);
		WpfUtil.SetVisibility(AuthenticationType == AzureBlobStorageAuthenticationType.ContainerSas, tbSasUrl, pwdSasUrl);

		WpfUtil.EnableControls(!CastedDataConnector.WasAuthorized && UseCustomClientId, txtClientId);
		WpfUtil.EnableControls(CastedDataConnector.WasAuthorized, btnPickContainer);

		WpfUtil.SetVisibility(UseCustomClientId, txtClientId, txtTenant, lblClientId, lblTenant, lblOptional);
		WpfUtil.SetVisibility(CastedDataConnector.WasAuthorized, btnReset);
		WpfUtil.SetVisibility(!CastedDataConnector.WasAuthorized, btnAuthorize);
	}

	private void SelectOptionsTab() => tabControl.SelectedItem = tbiOptions;

	/// <summary>
	/// Lists containers with the stored token and fills the default container box. Cancellation is
	/// ignored, and other failures are logged and shown.
	/// </summary>
	private async void BtnPickContainer_OnClick(object sender, RoutedEventArgs e)
	{
		try
		{
			if (CastedDataConnector == null)
			{
				return;
			}

			if (!CastedDataConnector.WasAuthorized)
			{
				MessageDialogs.ShowError(Localize("not_authorized_yet"), this);
				return;
			}

			Cancel();
			_cts = new CancellationTokenSource();

			// Uses the edited connector itself rather than a copy, because its stored token is
			// needed to list containers.
			using var driver = new AzureBlobStorageDriver(CastedDataConnector, Global.FileSessionPool, DefaultContainer);
			var containers = await driver.ListContainersAsync(_cts.Token);
			// With one container, the box is filled directly. With three, a picker opens with the
			// first one preselected, and dismissing it keeps the current value.
			switch (containers.Count)
			{
				case 0:
					MessageDialogs.ShowError(Localize("no_containers_available"), this);
					return; 
				case 1:
					DefaultContainer = containers.First();
					break;
				default:
					{
						object container = containers.FirstOrDefault();
						if (SelectFromItemsWindow.ShowPicker(containers, ref container, null, Localize("choose_default_container"), Window.GetWindow(this)))
						{
							DefaultContainer = container.ToString();
						}
					}
					break;
			}
		}
		catch (OperationCanceledException)
		{
			// ignore
		}
		catch (Exception exc)
		{
			Loggers.Connectors.Error(exc, "Could not pick containers for Azure Blob Storage connection");
			DialogLauncher.OnDialogClosed();
			ExceptionDialog.ShowException(exc, "pick_containers_for_azure_blob_storage_failure", Window.GetWindow(this));
		}
	}

	/// <summary>
	/// Reloads the MSAL mutable state before reading IssueDate and UserPrincipalName. The date
	/// appears in the status text only when IssueDate has a value.
	/// </summary>
	private async void ShowStatus()
	{
		if (CastedDataConnector.WasAuthorized)
		{
			await CastedDataConnector.GetMutableStateAsync<MsalMutableState>(true, CancellationToken.None);

			string status = CastedDataConnector.IssueDate.HasValue
				? string.Format(Localize("managed_identity_status_auth_text"),
					CastedDataConnector.UserPrincipalName, CastedDataConnector.IssueDate.Value.ToShortDateString())
				: string.Format(Localize("managed_identity_status_noauth_text"), CastedDataConnector.UserPrincipalName);
			tbStatus.Text = status;
			bdrStatus.Background = (Brush)FindResource("statusGoodBrush");
			bdrStatus.BorderBrush = (Brush)FindResource("statusGoodBorderBrush");
		}
		else
		{
			tbStatus.Text = Localize("managed_identity_status_notauth_text");
			bdrStatus.Background = (Brush)FindResource("statusNeutralBrush");
			bdrStatus.BorderBrush = (Brush)FindResource("statusNeutralBorderBrush");
		}
	}

	#endregion

	#region Event Handling

	private void btnAuthorize_Click(object sender, RoutedEventArgs e) => Authorize();

	private void btnReset_Click(object sender, RoutedEventArgs e) => Reset();

	/// <summary>
	/// A null, indeterminate IsChecked counts as false.
	/// </summary>
	private bool UseCustomClientId
	{
		get => chkUseCustomClientId.IsChecked ?? false;
		set => chkUseCustomClientId.IsChecked = value;
	}

	private bool UseHierarchicalNamespace
	{
		get => chkUseHNS.IsChecked ?? false;
		set => chkUseHNS.IsChecked = value;
	}

	private void ChkCheckedUnchecked(object sender, RoutedEventArgs e) => SetAvailabilityOfControls();

	/// <summary>
	/// Unlike checkbox changes, which only refresh visibility, changing the authentication type
	/// also raises OnChanged.
	/// </summary>
	private void cboAuthenticationType_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		SetAvailabilityOfControls();
		OnChanged(EventArgs.Empty);
	}

	#endregion

	#region UI Properties

	/// <summary>
	/// All text getters trim, so stored and validated values carry no surrounding whitespace.
	/// </summary>
	private string ClientId
	{
		get => txtClientId.Text.Trim();
		set => txtClientId.Text = value;
	}

	private string DefaultContainer
	{
		get => txtDefaultContainer.Text.Trim();
		set => txtDefaultContainer.Text = value;
	}

	private string Tenant
	{
		get => txtTenant.Text.Trim();
		set => txtTenant.Text = value;
	}

	private string AccountName
	{
		get => txtAccountName.Text.Trim();
		set => txtAccountName.Text = value;
	}

	/// <summary>
	/// Not trimmed, unlike the text box properties. IsHttpUrl trims only for its own check, so the
	/// stored URL keeps any whitespace.
	/// </summary>
	private string SasUrl
	{
		get => pwdSasUrl.Password;
		set => pwdSasUrl.Password = value;
	}

	/// <summary>
	/// Reads and sets the selected enum value of the combo box through its helper extensions.
	/// </summary>
	private AzureBlobStorageAuthenticationType AuthenticationType
	{
		get => cboAuthenticationType.SelectedEnumValue<AzureBlobStorageAuthenticationType>();
		set => cboAuthenticationType.Initialize(value);
	}

	#endregion

}
