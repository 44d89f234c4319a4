/*
 * Edits the settings of an S3-compatible data connector in a tabbed WPF form and tests whether
 * those settings can connect. ShowProperties copies the connector's values into the controls,
 * Validate checks the form, and Apply writes the form back through ApplyTo. Test runs a
 * cancellable connection check on a temporary connector built from the form. The private
 * form-value properties wrap the controls; every text value is trimmed except the passwords and
 * the session token.
 */
#region Using directives

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.AmazonServices;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

using Views;

#endregion

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for AmazonS3CompatibleDataConnectorControl.xaml
/// </summary>
internal partial class AmazonS3CompatibleDataConnectorControl
{
	/// <summary>
	/// Token source for the latest connection test. Test cancels the previous one before replacing
	/// it, and Cancel signals whichever is current.
	/// </summary>
	private CancellationTokenSource _cts;

	#region Constructor

	/// <summary>
	/// Инициализация нового экземпляра класса.
	/// </summary>
	public AmazonS3CompatibleDataConnectorControl()
	{
		InitializeComponent();
	}

	#endregion

	#region Properties

	/// <summary>
	/// Null when no connector is set or it is another type, and then ShowProperties and Apply do
	/// nothing.
	/// </summary>
	private AmazonS3CompatibleDataConnector CastedDataConnector => DataConnector as AmazonS3CompatibleDataConnector;

	public override bool CanTest => true;

	#endregion

	#region Methods

	#region Public methods

	public override void ShowProperties()
	{
		if (CastedDataConnector == null)
			return;

		AccessKeyId = CastedDataConnector.AccessKeyId;
		SecretAccessKey = CastedDataConnector.SecretAccessKey;
		DeleteIncompleteMultipartUploads = CastedDataConnector.DeleteIncompleteMultipartUploads;
		ServiceURL = CastedDataConnector.ServiceUrl;
		DefaultBucket = CastedDataConnector.DefaultPartition;
		ForcePathStyleUrls = CastedDataConnector.ForcePathStyleUrls;

		UseSessionToken = CastedDataConnector.UseSessionToken;
		SessionToken = CastedDataConnector.SessionToken;

		UseProxy = CastedDataConnector.UseProxy;
		ProxyHost = CastedDataConnector.ProxyHost;
		ProxyPort = CastedDataConnector.ProxyPort;
		ProxyLogin = CastedDataConnector.ProxyLogin;
		ProxyPassword = CastedDataConnector.ProxyPassword;

		// Called explicitly so that the proxy and session-token fields match the loaded flags even
		// when setting a check box does not change its state and raises no event.
		SetAvailabilityOfControls();
	}


	/// <summary>
	/// Checks fields in order and stops at the first failure. Most checks receive a tab selector
	/// that brings the failing field into view. The service URL check passes null, so the tab does
	/// not change.
	/// </summary>
	public override bool Validate()
	{
		if (!txtAccessKeyId.ValidateInput("Common_txtAccessKeyId.NullWarning", false, SelectConnectionTab, false))
			return false;

		if (!ValidationHelper.ValidatePasswordBox(pwdSecretAccessKey, "Common_pwdSecretAccessKey.NullWarning", SelectConnectionTab))
			return false;

		if (!ValidationHelper.ValidateTextBox(txtServiceUrl, "AmazonS3CompatibleDataConnectorControl_txtServiceUrl.WrongDataWarning", false, null, false))
			return false;

		// Proxy host and port are required only when the proxy is on. The session token is
		// required only when its check box is on.
		if (UseProxy)
		{
			if (!txtProxyHost.ValidateInput("Email_txtShortServer.NullWarning", false, SelectProxyTab, false))
				return false;
			if (!numProxyPort.Validate("Email_numShortServerPort.NullWarning", SelectProxyTab))
				return false;
		}

		if (UseSessionToken)
			if (!txtSessionToken.ValidateInput("\"Session token\" content is empty!", false, SelectAdvancedTab, false))
				return false;

		return true;
	}

	public override void Apply()
	{
		ApplyTo(CastedDataConnector);
	}

	/// <summary>
	/// Shared by Apply and Test, so the saved settings and the tested settings come from the same
	/// mapping.
	/// </summary>
	private void ApplyTo(AmazonS3CompatibleDataConnector dataConnector)
	{
		if (dataConnector == null)
			return;

		dataConnector.AccessKeyId = AccessKeyId;
		dataConnector.SecretAccessKey = SecretAccessKey;
		dataConnector.DeleteIncompleteMultipartUploads = DeleteIncompleteMultipartUploads;
		dataConnector.ServiceUrl = ServiceURL;
		dataConnector.DefaultPartition = DefaultBucket;
		dataConnector.ForcePathStyleUrls = ForcePathStyleUrls;

		dataConnector.UseSessionToken = UseSessionToken;
		dataConnector.SessionToken = SessionToken;

		dataConnector.UseProxy = UseProxy;
		dataConnector.ProxyHost = ProxyHost;
		// Uses a pattern match instead of the throwing ProxyPort getter. An empty box leaves the
		// connector's existing port unchanged.
		if (numProxyPort.GetValueAsInt() is int proxyPort)
			dataConnector.ProxyPort = proxyPort;
		dataConnector.ProxyLogin = ProxyLogin;
		dataConnector.ProxyPassword = ProxyPassword;
	}


	public override async Task Test()
	{
		if (DataConnector == null)
			return;

		// Stops a test that is still running before validating and starting a new one.
		Cancel();
		if (!Validate())
			return;

		_cts = new CancellationTokenSource();
		DialogLauncher.ShowBlockingDialog(Localize("Common_ConnectionTest.Start"), _cts, GetOwnerWindow(), 200);
		// Tests a fresh connector that shares only the project. The form's values are checked
		// without changing the connector being edited.
		var dataConnector = new AmazonS3CompatibleDataConnector() { Project = DataConnector.Project };
		ApplyTo(dataConnector);
		try
		{
			await new AmazonCommandDriver(dataConnector, Global.FileSessionPool).CheckConnection(_cts.Token, true);
			// Closes the blocking dialog before the success message appears.
			DialogLauncher.OnDialogClosed();
			MessageDialogs.ShowInformation(Localize("Common_ConnectionTest.Success"), this);
		}
		catch (OperationCanceledException) when (_cts.IsCancellationRequested)
		{
		}
		catch (Exception ex)
		{
			// Logs the error, closes the blocking dialog, then shows the exception in the window
			// that contains this control.
			Loggers.Connectors.Error(ex, "S3 Compatible connect error");
			DialogLauncher.OnDialogClosed();
			ExceptionDialog.ShowException(ex, "AmazonS3CompatibleDataConnectorControl_Test.ErrorMessage", Window.GetWindow(this));
		}
	}


	public override void Cancel()
	{
		// Null-conditional, so it does nothing before the first test.
		_cts?.Cancel();
	}

	#endregion Public methods

	#region Event handlers

	private void lnkHelp_Click(object sender, RoutedEventArgs e)
	{
		ProcessLauncher.OpenTarget("Amazon-S3-compatible", null);
	}


	private void chkUseSessionToken_CheckedUnchecked(object sender, RoutedEventArgs e)
	{
		SetAvailabilityOfControls();
	}


	private void chkUseProxy_CheckedUnchecked(object sender, RoutedEventArgs e)
	{
		SetAvailabilityOfControls();
	}

	#endregion Events handlers

	#region Private members

	private void SetAvailabilityOfControls()
	{
		// Proxy labels and inputs are shown or hidden together according to the proxy check box.
		WpfUtil.SetVisibility(UseProxy, tbProxyHost, txtProxyHost, tbProxyPort, numProxyPort, tbProxyLogin, txtProxyLogin, tbProxyPassword, pwdProxyPassword);
		WpfUtil.SetVisibility(UseSessionToken, txtSessionToken);
	}


	#region Selectors

	/// <summary>
	/// Выбор вкладки Connection.
	/// </summary>
	private void SelectConnectionTab()
	{
		tabControl.SelectedItem = tbiConnection;
	}

	/// <summary>
	/// Выбор вкладки Advanced.
	/// </summary>
	private void SelectAdvancedTab()
	{
		tabControl.SelectedItem = tbiAdvanced;
	}

	/// <summary>
	/// Выбор вкладки Proxy.
	/// </summary>
	private void SelectProxyTab()
	{
		tabControl.SelectedItem = tbiProxy;
	}

	#endregion

	#endregion

	#endregion Methods

	#region Form values

	#region Connection

	private string AccessKeyId
	{
		get => txtAccessKeyId.Text.Trim();
		set => txtAccessKeyId.Text = value;
	}

	private string SecretAccessKey
	{
		get => pwdSecretAccessKey.Password;
		set => pwdSecretAccessKey.Password = value;
	}

	private bool DeleteIncompleteMultipartUploads
	{
		// A null IsChecked throws here. The advanced check boxes use GetValueOrDefault and read
		// null as false.
		get => chkDeleteIncompleteMultipartUploads.IsChecked!.Value;
		set => chkDeleteIncompleteMultipartUploads.IsChecked = value;
	}

	private string ServiceURL
	{
		get => txtServiceUrl.Text.Trim();
		set => txtServiceUrl.Text = value;
	}

	private string DefaultBucket
	{
		get => txtDefaultBucket.Text.Trim();
		set => txtDefaultBucket.Text = value;
	}

	#endregion

	#region Advanced

	private bool ForcePathStyleUrls
	{
		// An indeterminate check box counts as unchecked.
		get => chkForcePathStyleUrls.IsChecked.GetValueOrDefault();
		set => chkForcePathStyleUrls.IsChecked = value;
	}

	private bool UseSessionToken
	{
		get => chkUseSessionToken.IsChecked.GetValueOrDefault();
		set => chkUseSessionToken.IsChecked = value;
	}

	private string SessionToken
	{
		// Not trimmed, unlike the other text fields.
		get => txtSessionToken.Text;
		set => txtSessionToken.Text = value;
	}

	#endregion

	#region Proxy

	private bool UseProxy
	{
		// Like DeleteIncompleteMultipartUploads, this getter throws if the check box is
		// indeterminate.
		get => chkUseProxy.IsChecked!.Value;
		set => chkUseProxy.IsChecked = value;
	}

	private string ProxyHost
	{
		get => txtProxyHost.Text.Trim();
		set => txtProxyHost.Text = value;
	}

	private int ProxyPort
	{
		// Throws when the box holds no number. With the proxy on, Validate checks the port first.
		// ApplyTo reads the box directly and skips the port when the box is empty.
		get => numProxyPort.GetValueAsInt()!.Value;
		set => numProxyPort.Value = value;
	}

	private string ProxyLogin
	{
		get => txtProxyLogin.Text.Trim();
		set => txtProxyLogin.Text = value;
	}

	private string ProxyPassword
	{
		get => pwdProxyPassword.Password;
		set => pwdProxyPassword.Password = value;
	}

	#endregion

	#endregion Form values
}
