using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Xunit;

namespace Morph.Tests.Contracts;

// A connector's mutable state is kept in the SQLite repository: written, read back, and overwritten by a
// writer that names the row version it read (a writer holding an older version is turned away).
public class MutableStateRepositoryTests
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
    public async Task State_is_set_read_back_and_overwritten_by_its_row_version()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
        try
        {
            var repository = new SqliteMutableStateRepository<object>(path, new OpenKeyService(ReadAccessMasterKey.Generate()));
            var key = new MutableStateCompositeKey(Guid.NewGuid(), "OAuth2Token", "user-1");
            DateTime written = DateTime.UtcNow.AddMinutes(-1);

            MutableStateRowVersion first = MutableStateRowVersion.New();
            await repository.ReplaceMutableStateRecordData(key, "{\"token\":\"a\"}", written, false, false,
                OverwriteBehavior.Overwrite, MutableStateRowVersion.Empty, first, CancellationToken.None);

            SqliteMutableRecord? read = await repository.LoadMutableStateRecordData(key, CancellationToken.None);
            Assert.Equal("{\"token\":\"a\"}", read?.RawValue);
            Assert.Equal(first.SerializeToString(), read?.RowVersion);

            MutableStateRowVersion second = MutableStateRowVersion.New();
            await repository.ReplaceMutableStateRecordData(key, "{\"token\":\"b\"}", DateTime.UtcNow, first, second, CancellationToken.None);
            Assert.Equal("{\"token\":\"b\"}", (await repository.LoadMutableStateRecordData(key, CancellationToken.None))?.RawValue);

            await Assert.ThrowsAsync<OptimisticConcurrencyException>(() => repository.ReplaceMutableStateRecordData(
                key, "{\"token\":\"c\"}", DateTime.UtcNow, first, MutableStateRowVersion.New(), CancellationToken.None));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
