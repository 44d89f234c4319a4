using Morph.CSContracts;
using Morph.CSContracts.Network;
using System.Linq;

/// <summary>
/// Both collections start empty rather than null.
/// </summary>
public sealed class ConnectionOptions
{
    private InvalidSslCertificateHandling invalidSslCertificateHandling;
    private ToggleState toggleState = new ToggleState();
    private KeyValuePairXmlCollection keyValuePairs = new KeyValuePairXmlCollection();

    /// <summary>
    /// The network options of an SSL configuration: how invalid certificates are handled, and the certificates
    /// allowed by host (the pairs: host and SHA-256 fingerprint).
    /// </summary>
    public static ConnectionOptions FromSslConfiguration(SslManagerConfiguration configuration)
    {
        var options = new ConnectionOptions { invalidSslCertificateHandling = configuration.InvalidCertificateHandling };
        if (configuration.CertificatesWhilelist != null)
        {
            foreach (var (host, fingerprint) in configuration.CertificatesWhilelist.Entries)
            {
                options.keyValuePairs.Add(new Morph.CSContracts.KeyValuePair(host, fingerprint));
            }
        }
        return options;
    }

    /// <summary>
    /// The SSL configuration these options give (the default protocols).
    /// </summary>
    public SslManagerConfiguration ToSslConfiguration()
    {
        return new SslManagerConfiguration(SslProtocolsConfiguration.Default, invalidSslCertificateHandling,
            keyValuePairs.Select(pair => (pair.Key, pair.Value)).ToList());
    }
}
