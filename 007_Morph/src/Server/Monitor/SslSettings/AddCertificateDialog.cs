/*
 * Lets the user pick a certificate file and password, checks the certificate, then imports it into
 * the Windows certificate store and returns its thumbprint. The upload click first runs
 * ValidateAndRead, which opens the file's bytes in memory, passes the certificate to the shared
 * SslCertificateValidator and reports any errors or warnings. Only if that succeeds is the
 * certificate imported and read access to its private key granted to the service account. Closing
 * the dialog or starting a new check cancels any validation still running.
 * ShowAddCertificateDialog is the entry point and returns an empty string when the dialog is
 * cancelled.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Server.Monitor.SslSettings
{
	internal partial class AddCertificateDialog : Dialog
	{
		/// <summary>
		/// ValidateAndRead sets this from the loaded certificate, then the upload replaces it with
		/// the value ImportCertificate returns; it is only read when the dialog result is true.
		/// </summary>
		public string Thumbprint { get; set; } = string.Empty;
		/// <summary>
		/// A single instance for the dialog's lifetime, so OnClosing and each new check can cancel
		/// a run that is still pending.
		/// </summary>
		private readonly SslCertificateValidator _certValidator = new SslCertificateValidator();

		public AddCertificateDialog()
		{
			InitializeComponent();
			this.Loaded += window_Loaded;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			SizeToContent = SizeToContent.WidthAndHeight;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			_certValidator.Cancel();
			base.OnClosing(e);
		}

		private void window_Loaded(object sender, EventArgs e)
		{
			ctlCertificate.Focus();
		}

		private async void btnUpload_Click(object sender, RoutedEventArgs e)
		{
			if (!await ValidateAndRead())
				return;

			try
			{
				// Import it into windows cert store and remember thumbprint
				Thumbprint = CertHelper.ImportCertificate(ctlCertificate.FileName, pwdPassword.Password);

				// Grant access to current service account
				var account = ServiceAccountHelper.QueryServiceAccount("TordaNixServer");
				// An empty account name skips the grant, but the import still counts as a success.
				if (!string.IsNullOrEmpty(account))
					PrivateKeyAccessGranter.GrantPrivateKeyAccess(Thumbprint, account, PrivateKeyAccessPermission.GENERIC_READ, true);
				else
					MessageBoxUtil.InformationMessageBox(Localize("Certificate was uploaded successfully, but permissions for the service account were not set."), owner: this);

				// Setting DialogResult closes the window and makes ShowDialog return true.
				DialogResult = true;
			}
			catch (Exception ex)
			{
				MessageBoxUtil.ErrorMessageBox(string.Format(Localize("Can't use upload specified SSL certificate: {0}"), ex.Message), owner: this);
			}
		}

		private async Task<bool> ValidateAndRead()
		{
			_certValidator.Cancel();

			// Basic validation
			if (!ctlCertificate.Validate(true))
				return false;

			if (!File.Exists(ctlCertificate.FileName))
			{
				ctlCertificate.Focus();
				MessageBoxUtil.ErrorMessageBox(Localize("The specified SSL certificate file doesn't exist."), owner: this);
				return false;
			}

			try
			{
				var certData = await File.ReadAllBytesAsync(ctlCertificate.FileName);
				// EphemeralKeySet keeps the private key in memory only, so this copy used for
				// checking is not written anywhere.
				using var cert = new X509Certificate2(certData, pwdPassword.Password, X509KeyStorageFlags.EphemeralKeySet);

				// The wait cursor is cleared on every exit path below, including the catch blocks.
				Mouse.OverrideCursor = Cursors.Wait;
				var validationResult = await _certValidator.Validate(cert);
				Mouse.OverrideCursor = null;

				if (!validationResult.IsValid)
				{
					// We do not allow using the certificate in this case, because it's either invalid in itself, or doesn't work on this computer
					throw new Exception(string.Join(Environment.NewLine, validationResult.Errors));
				}

				if (validationResult.Warnings.Count > 0)
				{
					// Warn that there may be some validation problems disovered only when actully using the certificate
					MessageBoxUtil.InformationMessageBox(string.Join(Environment.NewLine, validationResult.Warnings), owner: this);
				}

				// Thumbprint
				Thumbprint = cert.Thumbprint;
				return true;
			}
			catch (OperationCanceledException)
			{
				// This one is OK, ignore it
				Mouse.OverrideCursor = null;
				// A cancellation caused by closing or by a repeated click returns false without
				// any message.
				return false;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				ctlCertificate.Focus();
				MessageBoxUtil.ErrorMessageBox(string.Format(Localize("Can't add the selected certificate:\r\n{0}"), ex.Message), owner: this);
				return false;
			}
		}

		public static string ShowAddCertificateDialog()
		{
			var window = new AddCertificateDialog();
			// GetValueOrDefault turns a null result, such as closing the window without a result,
			// into false.
			if (window.ShowDialog().GetValueOrDefault())
				return window.Thumbprint;

			return string.Empty;
		}
	}
}
