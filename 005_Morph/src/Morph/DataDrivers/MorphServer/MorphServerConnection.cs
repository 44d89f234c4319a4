using System;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
	{
	/// <summary>
	/// A connection to MorphServer, holding the API client and its session.
	/// </summary>
	public class MorphServerConnection : IDisposable
		{
		public MorphServerConnection(
			IExtendedMorphServerApiClient apiClient, 
			ApiSession apiSession,
			Morph.CSContracts.DataConnectors.MorphServerDataConnector morphServerDataConnector)
			{
			ApiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
			ApiSession = apiSession ?? throw new ArgumentNullException(nameof(apiSession));
			MorphServerDataConnector = morphServerDataConnector;
			}

		/// <summary>
		/// The API client of the connection.
		/// </summary>
		public IExtendedMorphServerApiClient ApiClient { get; private set; }

		/// <summary>
		/// The session of the connection.
		/// </summary>
		public ApiSession ApiSession { get; private set; }

		private Morph.CSContracts.DataConnectors.MorphServerDataConnector MorphServerDataConnector { get; set; }

		public void Dispose()
			{
			// A failing step skips the steps after it, so the fields can stay set.
			try
				{
				// Runs before the session and client are disposed, because it reads the client's
				// live HTTP security state. The connector is optional, so a null one skips this
				// step. The state is the one IMorphServerApiClient exposes, which
				// IExtendedMorphServerApiClient extends.
				MorphServerDataConnector?.SetHttpSecurityState(MorphHttpSecurityStateMapper.Convert(ApiClient.HttpSecurityState));
				// The session is released before the client that it depends on.
				ApiSession.Dispose();
				ApiClient.Dispose();
				ApiClient = null;
				ApiSession = null;
				MorphServerDataConnector = null;
				}
			catch (Exception)
				{
				// ignored
				}
			}
		}
	}
