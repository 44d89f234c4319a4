using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Client;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.DataServices.Aux;

namespace Morph.DataDrivers.MorphServer
{
	/// <summary>
	/// Opens a <see cref="MorphServerConnection"/> via the Morph Server SDK using
	/// the connector's space name and password.
	/// </summary>
	public static class MorphServerAuthenticationBroker
	{
		/// <summary>
		/// Opens a legacy session on the connector's server with its space name and password, and
		/// returns a connection that holds the client, the session and the connector.
		/// </summary>
		public static async Task<MorphServerConnection> OpenSessionAsync(
			MorphServerDataConnector connector, CancellationToken cancellationToken)
		{
			if (connector is null)
			{
				throw new ArgumentNullException(nameof(connector));
			}

			// Checked before any client is built, so an already-cancelled token throws without
			// creating or disposing a client.
			cancellationToken.ThrowIfCancellationRequested();

			var request = new OpenLegacySessionRequest
			{
				SpaceName = connector.Space,
				Password = connector.Password,
			};

			var client = new Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient(CreateClientConfiguration(connector));
			try
			{
				// The client is owned by the returned connection on success; if opening the
				// session fails or is cancelled, it is disposed here so no client leaks, and the
				// original exception is rethrown unchanged.
				var session = await client.OpenLegacySessionAsync(request, cancellationToken);
				return new MorphServerConnection(client, session, connector);
			}
			catch
			{
				client.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Builds an SDK <c>ClientConfiguration</c> from the connector's server address,
		/// HTTP security state and allowed certificate fingerprint.
		/// </summary>
		internal static ClientConfiguration CreateClientConfiguration(MorphServerDataConnector connector)
		{
			if (connector is null)
			{
				throw new ArgumentNullException(nameof(connector));
			}

			// The effective address, not a raw field, decides which server the client talks to.
			var uri = connector.EffectiveServerUri;
			return new ClientConfiguration
			{
				ApiUri = uri,
				HttpSecurityState = MorphHttpSecurityStateMapper.Convert(connector.HttpSecurityState),
				ServerCertificateCustomValidationCallback = SslManager.CreateCertificateValidationCallbackForSdk(
					connector.AllowedIncorrectCertificateFingerprint),
			};
		}

		/// <summary>
		/// Creates an extended Morph SDK client for the connector without opening a session.
		/// </summary>
		public static Morph.DataDrivers.ExtendedMorphSdk.IExtendedMorphServerApiClient CreateExtendedClient(
			MorphServerDataConnector dataConnector)
		{
			if (dataConnector is null)
			{
				throw new ArgumentNullException(nameof(dataConnector));
			}

			return new Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient(CreateClientConfiguration(dataConnector));
		}

		/// <summary>
		/// Creates an extended Morph SDK client directly from a server URL without a connector.
		/// </summary>
		public static Morph.DataDrivers.ExtendedMorphSdk.IExtendedMorphServerApiClient CreateExtendedClient(string url)
		{
			if (url is null)
			{
				throw new ArgumentNullException(nameof(url));
			}

			// With no connector there is no security state or fingerprint to apply, so only the
			// API address is set and the SDK's own defaults govern certificate checks.
			return new Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient(
				new ClientConfiguration
				{
					ApiUri = Morph.CSContracts.Util.NetworkUtil.CreateUriFromHost(url),
				});
		}
	}
}
