using System;
using System.Security.Cryptography;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// Passwords and tokens kept in project, connector and settings files go through StringProtector
// (XmlUtil's protected attributes, SslSettings, the Google connector's stored data).
public class StoredCredentialTests
{
    // Reading with another key must fail rather than give back a wrong password.
    [Fact]
    public void Protected_text_read_with_another_key_is_rejected()
    {
        string stored = StringProtector.Encrypt("s3cret", "SslPwdSalt");

        Assert.ThrowsAny<CryptographicException>(() => StringProtector.Decrypt(stored, "OtherSalt"));
    }
}
