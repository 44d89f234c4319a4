using System;
using System.Security.Cryptography;
using Morph.CSContracts.Encryption;
using Xunit;

namespace Morph.Tests.CSContracts;

// The repository's read key is stored under its read password (ReadAccessMasterKey), and the mutable
// states of the SQLite repository are encrypted with that key (EncryptionService).
public class RepositoryKeyTests
{
    private sealed class OpenKeyService : EncryptionService<object>
    {
        public OpenKeyService(ReadAccessMasterKey key) => ReadKeyProvider = () => key;
        protected override bool HasReadKey(object container) => true;
        protected override ReadAccessMasterKey GetReadKey(object container, string readPassword) => ReadKeyProvider();
        protected override WriteAccessRsaCertificate GetPublicWriteKey(object container) => null;
        protected override WriteAccessRsaCertificate GetPrivateWriteKey(object container, string writePasswordHash) => null;
        protected override void SetWriteKeys(object container, WriteAccessRsaCertificate writeKey, string writePasswordHash) { }
        protected override void SetReadKey(object container, ReadAccessMasterKey readKey, string readPassword) { }
        protected override void EnsureReadKeyValid(object container) { }
    }

    [Fact]
    public void Mutable_state_round_trips_and_a_changed_one_is_rejected()
    {
        var service = new OpenKeyService(ReadAccessMasterKey.Generate());
        string stored = service.EncryptMutableState("{\"token\":\"abc\"}");

        Assert.DoesNotContain("abc", stored);
        Assert.Equal("{\"token\":\"abc\"}", service.DecryptMutableState(stored));

        var other = new OpenKeyService(ReadAccessMasterKey.Generate());
        Assert.ThrowsAny<CryptographicException>(() => other.DecryptMutableState(stored));
    }
}
