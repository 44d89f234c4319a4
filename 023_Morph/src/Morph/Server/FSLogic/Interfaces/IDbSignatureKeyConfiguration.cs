/*
 * Exposes four separate byte-array keys, for gateway local entities, internal IdP hash encryption,
 * user identities and space config, plus async initialization and async reading and writing of the
 * spaces configuration.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Converters;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Configures signature key with fallbacks
/// </summary>
public interface IDbSignatureKeyConfiguration
{
    byte[] GetGatewayLocalEntitiesSignatureKey();
    byte[] GetInternalIdPHashCryptKey();
    byte[] GetUserIdentitiesSignatureKey();
    Task InitAsync();
    byte[] GetSpaceConfigSignatureKey();
    Task SetSpacesConfiguration(SpacesConfiguration spacesConfiguration);
    Task<SpacesConfiguration> GetSpacesConfiguration();
}
