using System.IO;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The monitor notes an exported master key in the server registry file (MasterKeysControl export through
// HubRegistryService), and no longer reminds of the export once the active key's thumbprint is there.
public class RegistryFileTests
{
    [Fact]
    public void Exported_master_key_is_noted_once_and_found_in_any_case()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            Assert.False(RegistryFile.IsMasterKeyExported(path, "AB12"));

            RegistryFile.NoteExportedMasterKey(path, "AB12");
            RegistryFile.NoteExportedMasterKey(path, "ab12");
            RegistryFile.NoteExportedMasterKey(path, "CD34");

            Assert.True(RegistryFile.IsMasterKeyExported(path, "ab12"));
            Assert.Equal(new[] { "AB12", "CD34" }, RegistryFile.Read(path).MasterKeyThumbprints);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
