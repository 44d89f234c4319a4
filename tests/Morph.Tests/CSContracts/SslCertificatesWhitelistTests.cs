using Morph.CSContracts.Network;
using Xunit;

namespace Morph.Tests.CSContracts;

// The certificates a user allows by host: the fingerprint pasted as a browser shows it, checked against the one the
// SSL manager computes from the certificate (lowercase hex, no separators).
public sealed class SslCertificatesWhitelistTests
{
    [Fact]
    public void A_fingerprint_pasted_in_colon_separated_upper_case_allows_its_certificate_for_the_host()
    {
        var whitelist = new SslCertificatesWhitelist(new[] { ("Db01.example.com", "AB:CD:EF:01") });

        Assert.True(whitelist.IsWhitelisted("db01.example.com", "abcdef01"));
        Assert.Equal(new[] { ("Db01.example.com", "AB:CD:EF:01") }, whitelist.Entries);
    }
}
