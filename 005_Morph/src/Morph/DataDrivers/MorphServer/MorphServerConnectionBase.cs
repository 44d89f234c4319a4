/*
 * Holds a Morph Server API client, its session and an optional MorphServerDataConnector for one
 * connection, and releases them together. The constructor rejects a null client or session.
 * Dispose first copies the client's HTTP security state back to the connector, then disposes the
 * session and the client and clears all three properties.
 */
using Morph.CSContracts.DataConnectors;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;


namespace Morph.DataDrivers.MorphServer
{
    public abstract class MorphServerConnectionBase<T> : IDisposable
        where T : class,IMorphServerApiClient,IDisposable
    {
        public MorphServerConnectionBase(T apiClient,ApiSession apiSession,MorphServerDataConnector morphServerDataConnector)
        {

            T client = apiClient;
            if (apiClient is null)
            {
                throw new ArgumentNullException(nameof(apiClient));
            }
            ApiClient = client;
            ApiSession = apiSession ?? throw new ArgumentNullException(nameof(apiSession));
            MorphServerDataConnector = morphServerDataConnector;
        }

        private T _apiClient;

        public T ApiClient
        {
            get => _apiClient;
            private set => _apiClient = value;
        }

        private ApiSession _apiSession;

        public ApiSession ApiSession
        {
            get => _apiSession;
            private set => _apiSession = value;
        }



        private MorphServerDataConnector _morphServerDataConnector;

        public MorphServerDataConnector MorphServerDataConnector
        {
            get => _morphServerDataConnector;
            private set => _morphServerDataConnector = value;
        }

        public void Dispose()
        {
            // Any exception is caught and dropped, which skips the remaining steps. A second
            // Dispose finds the properties null, fails at ApiSession.Dispose inside the try, and
            // so has no effect.
            try
            {
                MorphServerDataConnector?.SetHttpSecurityState(MorphHttpSecurityStateMapper.Convert(ApiClient.HttpSecurityState));


                ApiSession.Dispose();
                ApiClient.Dispose();
                ApiClient = null;
                ApiSession = null;
                MorphServerDataConnector = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
