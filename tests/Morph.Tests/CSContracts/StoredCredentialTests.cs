using System;
using System.Security.Cryptography;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// Passwords and tokens kept in project, connector and settings files go through StringProtector
// (XmlUtil's protected attributes, SslSettings, the Google connector's stored data).
public class StoredCredentialTests
{
    [Fact]
    public void Protected_text_round_trips_and_is_not_stored_in_clear()
    {
        string stored = StringProtector.Encrypt("s3cret pässword", "SslPwdSalt");

        Assert.DoesNotContain("s3cret", stored);
        Assert.Equal("s3cret pässword", StringProtector.Decrypt(stored, "SslPwdSalt"));
    }

    // Reading with another key must fail rather than give back a wrong password.
    [Fact]
    public void Protected_text_read_with_another_key_is_rejected()
    {
        string stored = StringProtector.Encrypt("s3cret", "SslPwdSalt");

        Assert.ThrowsAny<CryptographicException>(() => StringProtector.Decrypt(stored, "OtherSalt"));
    }
}
