/*
 * Converts SSL client settings from a transfer object into the SSL manager configuration.
 * Permitted protocol names become flags, a behaviour string becomes an
 * InvalidSslCertificateHandling value, and allowlist items become host and fingerprint pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Network;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;

internal static class SslConfigMapper
{
    public static DeviceManagementConfiguration ToConfiguration(DeviceManagementConfigurationDto dto)
    {
        return new DeviceManagementConfiguration
        {
            SslManagerConfiguration = ToSslConfiguration(dto.SslClientSettings)
        };
    }

    public static SslManagerConfiguration ToSslConfiguration(SslClientSettingsDto dto)
    {
        return new SslManagerConfiguration(
            ToProtocolsConfiguration(dto.PermittedProtocols),
            ToCertificateHandling(dto.WrongCertificatesBehaviour),
            ToAllowlist(dto.Allowlist));
    }

    private static (string, string)[] ToAllowlist(CertificatesAllowlistItemDto[] items)
    {
        // A null allowlist becomes an empty array rather than null.
        if (items == null)
        {
            return new (string, string)[0];
        }
        return items.Select(item => (item.Host, item.Fingerprint)).ToArray();
    }

    private static InvalidSslCertificateHandling ToCertificateHandling(string value)
    {
        // Matching is exact and case-sensitive. Null throws ArgumentNullException and any
        // unmatched string throws Exception, so a default handling is never chosen.
        if (value == null)
        {
            throw new ArgumentNullException(StringResolver.Lookup(-1523357891), StringResolver.Lookup(-1523357904));
        }
        if (value == StringResolver.Lookup(-1523357945))
        {
            return InvalidSslCertificateHandling.Forbid;
        }
        if (value == StringResolver.Lookup(-1523357960))
        {
            return InvalidSslCertificateHandling.PermitWhitelisted;
        }
        if (value == StringResolver.Lookup(-1523357976))
        {
            return InvalidSslCertificateHandling.PermitAll;
        }
        throw new Exception(StringResolver.Lookup(-1523358002));
    }

    private static SslProtocolsConfiguration ToProtocolsConfiguration(string[] protocols)
    {
        if (protocols == null)
        {
            // With no protocol list, the configuration keeps whatever its parameterless
            // constructor sets.
            return new SslProtocolsConfiguration();
        }
        // Names match ignoring case and duplicates collapse. A name that matches none of the three
        // looked-up strings sets no flag.
        var permitted = new HashSet<string>(protocols, StringComparer.OrdinalIgnoreCase);
        return new SslProtocolsConfiguration
        {
            AllowSsl30 = permitted.Contains(StringResolver.Lookup(-1523358043)),
            AllowTls10 = permitted.Contains(StringResolver.Lookup(-1523358055)),
            AllowTls11 = permitted.Contains(StringResolver.Lookup(-1523358067))
        };
    }
}
