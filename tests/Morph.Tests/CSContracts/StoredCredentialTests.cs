using System.Security.Cryptography;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

public class StoredCredentialTests
{
    // A password saved into a connector's XML is written encrypted and read back with the same key.
    [Fact]
    public void Protected_attribute_round_trips_and_is_not_stored_in_clear()
    {
        var element = new XElement("Connector");
        XmlUtil.AddProtectedStringAttribute(element, "Password", "s3cret pässword", "ConnectorSalt");

        string stored = element.Attribute("Password")!.Value;
        Assert.DoesNotContain("s3cret", stored);
        Assert.Equal("s3cret pässword", XmlUtil.GetProtectedXAttributeValue(element, "Password", "ConnectorSalt"));
    }

    // Reading with another key must fail rather than give back a wrong password.
    [Fact]
    public void Protected_attribute_read_with_another_key_is_rejected()
    {
        var element = new XElement("Connector");
        XmlUtil.AddProtectedStringAttribute(element, "Password", "s3cret", "ConnectorSalt");

        Assert.ThrowsAny<CryptographicException>(() => XmlUtil.GetProtectedXAttributeValue(element, "Password", "OtherSalt"));
    }

    // An empty password is not written, and a missing attribute reads as empty without decryption.
    [Fact]
    public void Empty_password_is_not_written_and_reads_as_empty()
    {
        var element = new XElement("Connector");
        XmlUtil.AddProtectedStringAttribute(element, "Password", string.Empty, "ConnectorSalt");

        Assert.Null(element.Attribute("Password"));
        Assert.Equal(string.Empty, XmlUtil.GetProtectedXAttributeValue(element, "Password", "ConnectorSalt"));
    }
}
