using Morph.CSContracts;
using Morph.CSContracts.Network;

/// <summary>
/// Both collections start empty rather than null.
/// </summary>
public sealed class ConnectionOptions
{
    private InvalidSslCertificateHandling invalidSslCertificateHandling;
    private ToggleState toggleState = new ToggleState();
    private KeyValuePairXmlCollection keyValuePairs = new KeyValuePairXmlCollection();
}
