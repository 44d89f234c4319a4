using System.Text;
using Morph.CSContracts.Encryption;
using Xunit;

namespace Morph.Tests.CSContracts;

// A data connector kept in an encrypted repository is stored through EncryptionService: encrypted with
// the repository's read key and signed with its private write key; a reader opens it with the read key
// and trusts it only when the signature checks out against the public write key.
public class EncryptionTests
{
    private const string Connector = "<data-connector type=\"sql\" server=\"db1\" user=\"sa\" password=\"s3cret pässword\" />";

    // Someone who can read the repository but holds another write key must not be able to pass off a
    // connector of their own.
    [Fact]
    public void Connector_signed_with_another_write_key_fails_verification()
    {
        var readKey = ReadAccessMasterKey.Generate();
        var writeKey = WriteAccessRsaCertificate.GenerateNew();

        string forged = EncryptionService<object>.EncryptConnectorWithCustomKeys(Connector, readKey, WriteAccessRsaCertificate.GenerateNew());

        Assert.False(EncryptedContainer.FromBase64String(forged).VerifySignature(writeKey.CloneAsPublic()));
    }
}
