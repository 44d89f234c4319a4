using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.MorphServer;

namespace Morph.CSContracts.ServerLink
{
    public sealed partial class ServerSpaceIdentifier
    {
        /// <summary>
        /// The space a server connector points at, chosen by its authentication type as the
        /// connector's connection spec chooses it.
        /// </summary>
        public static ServerSpaceIdentifier ForConnector(MorphServerDataConnector connector)
            => ConnectorConnectionSpec.From(connector).SpaceIdentifier;
    }
}
