/*
 * Declares an auth override kind, whose single value is a hub user, and an authenticator contract
 * that opens an API session for a server through an extended API client.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server  .Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    public enum ConnectorAuthOverrideType
    {
        HubUser = 0
    }

    public interface IPersistentAuthenticator
    {
        Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client,
            ServerIdentifier identifier,
            CancellationToken token);

        /// <summary>
        /// This overload takes an explicit credentials container, while the other overload takes
        /// only the server identifier.
        /// </summary>
        Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client,
            ServerCredentialsContainer credentialsContainer,
            ServerIdentifier identifier,
            CancellationToken token);
    }
}
