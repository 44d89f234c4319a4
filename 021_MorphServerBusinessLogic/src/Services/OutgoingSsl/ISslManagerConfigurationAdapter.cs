/*
 * Converts server-level outgoing SSL settings into the SslManagerConfiguration type from the
 * network contracts.
 */
using Morph.CSContracts.Network;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public interface ISslManagerConfigurationAdapter
{
    SslManagerConfiguration AdaptFrom(OutgoingSslSettings sslSettings);
}
