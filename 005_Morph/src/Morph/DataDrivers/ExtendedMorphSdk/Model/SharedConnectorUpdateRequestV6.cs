/*
 * Update request that carries two save tokens in place of a timestamp and user name; the tokens
 * default to null and the hash to empty.
 */
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public sealed class SharedConnectorUpdateRequestV6
    {
        public SerializedConnectorData ConnectorData { get; set; } = new SerializedConnectorData();
        public string SharedSaveToken { get; set; }
        public string CapsuleSaveToken { get; set; }

        public string WritePasswordHash { get; set; } = string.Empty;
    }
}
