using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.Monitor.Services
{
	/// <summary>
	/// Applies the listener settings: opens the inbound firewall port, grants the service
	/// account access to the certificate's private key when HTTPS is enforced, and hands the
	/// port, HTTPS flag and thumbprint to the rescue-login callback.
	/// </summary>
	internal sealed class KestrelEndpointConfigurator : IKestrelEndpointConfigurator
	{
		private readonly Func<int, bool, string, Task> updateRescueLogin;

		public KestrelEndpointConfigurator(Func<int, bool, string, Task> updateRescueLogin = null)
		{
			this.updateRescueLogin = updateRescueLogin;
		}

		/// <summary>
		/// Applies the given listener settings.
		/// </summary>
		/// <param name="settings">Port, HTTPS flag and certificate to apply.</param>
		/// <param name="cancellationToken">Checked once before any work is started.</param>
		public async Task ApplyAsync(ServerSettings settings, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(settings);
			// Cancellation is honoured only here; once the firewall step starts, the work runs to
			// the end.
			cancellationToken.ThrowIfCancellationRequested();

			// Replace the inbound firewall rule with one for the configured port.
			AdvFirewallWrapper.TryDeleteIncomingConnectionsRule();
			// The old rule is deleted first so only the configured port stays open; the delete is
			// a try and may leave nothing to remove.
			AdvFirewallWrapper.AllowIncomingConnections(settings.Port);

			// Read even without HTTPS, because the rescue-login callback gets the thumbprint
			// either way, empty for other certificate kinds.
			string thumbprint = ExtractThumbprint(settings);

			// Private-key access so the service account can use the certificate.
			if (settings.SslSettings.ForceSSL)
			{
				if (string.IsNullOrWhiteSpace(thumbprint))
				{
					// Under HTTPS only a thumbprint certificate can be used, since any other kind
					// gives an empty thumbprint and fails here.
					throw new InvalidOperationException("HTTPS is enabled, but SSL certificate thumbprint is not configured.");
				}

				// Without the service account's read access to the private key, the service could
				// not serve HTTPS with this certificate.
				string serviceAccount = ServiceAccountHelper.QueryServiceAccount("TordaNixServer");
				if (string.IsNullOrWhiteSpace(serviceAccount))
				{
					throw new InvalidOperationException("Could not determine the Windows service account.");
				}

				PrivateKeyAccessGranter.GrantPrivateKeyAccess(
					thumbprint,
					serviceAccount,
					PrivateKeyAccessPermission.Read,
					true);
			}

			// The callback is optional and runs last, after the port and key access are set.
			if (updateRescueLogin != null)
			{
				await updateRescueLogin(settings.Port, settings.SslSettings.ForceSSL, thumbprint);
			}
		}

		/// <summary>Returns the thumbprint of a thumbprint certificate; empty otherwise.</summary>
		private static string ExtractThumbprint(ServerSettings settings)
		{
			if (settings.SslSettings.Certificate is ThumbprintCertificate thumbprintCert)
			{
				return thumbprintCert.Thumbprint;
			}
			return string.Empty;
		}
	}
}
