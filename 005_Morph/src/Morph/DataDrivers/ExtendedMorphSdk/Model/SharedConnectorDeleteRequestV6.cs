/*
 * Deletes by save token rather than by name and timestamp, and the hash defaults to empty.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public sealed class SharedConnectorDeleteRequestV6
    {
        public string SharedSaveToken { get; set; }

        public string WritePasswordHash { get; set; } = string.Empty;
    }
}
