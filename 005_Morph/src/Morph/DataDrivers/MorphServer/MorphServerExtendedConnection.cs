/*
 * Closes MorphServerConnectionBase over the extended API client interface, adding only a
 * constructor that passes its arguments unchanged to the base.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    public sealed class MorphServerExtendedConnection : MorphServerConnectionBase<IExtendedMorphServerApiClient>
    {
        public MorphServerExtendedConnection(IExtendedMorphServerApiClient apiClient,ApiSession apiSession,MorphServerDataConnector morphServerDataConnector) : base(apiClient,apiSession,morphServerDataConnector)
        {
        }
    }
}
