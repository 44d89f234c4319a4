using System;
using System.Data.SQLite;
using System.IO;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection;
using Morph.CSContracts.Encryption;
using Xunit;
using VaultSchema = Morph.CSContracts.Properties.Resources.SqliteStatements.CredentialVault;

namespace Morph.Tests.CSContracts;

// The server's credential vault (a SQLite file, its master key kept with the data protection the web console's
// start gives it off Windows); a vault of the first version is migrated when it is first opened.
public class CredentialVaultTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "morph-vault-" + Guid.NewGuid().ToString("N"));

    public CredentialVaultTests() => Directory.CreateDirectory(_folder);

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private ServerCredentialVault Vault() => new(Path.Combine(_folder, "VaultDatabase.sqlite"), "instance-key")
    {
        KeyProtection = DataProtectionProvider.Create(new DirectoryInfo(Path.Combine(_folder, "keys"))),
    };

    // Rows of the first version have no master key thumbprint (the migration adds the column); a row holding no
    // value must not stop the migration, and the vault keeps secrets afterwards.
    [Fact]
    public void A_first_version_vault_with_an_empty_row_is_migrated_and_keeps_secrets()
    {
        SQLiteConnection.CreateFile(Path.Combine(_folder, "VaultDatabase.sqlite"));
        using (var cx = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "VaultDatabase.sqlite")))
        {
            cx.Open();
            using var cmd = new SQLiteCommand(VaultSchema.CreateMasterKeySchema + VaultSchema.CreateCredentialsSchema +
                "INSERT INTO Credentials (Id, Usage, Scope, Entropy, Value) VALUES ('Default', 'spacepwd', '$LOCALMACHINE$', '', '');", cx);
            cmd.ExecuteNonQuery();
        }

        Vault().UpsertProviderCredentials(new ProviderCredentialsContainer("idp-1", XDocument.Parse("<idp secret=\"s3cret\" />")));

        Assert.Equal("s3cret", Vault().GetProviderCredentials("idp-1").XDocument.Root.Attribute("secret").Value);
    }

    // A space's API server reads its own credentials only, also where another space's name begins with its name.
    [Fact]
    public void The_api_credentials_of_a_space_are_read_without_those_of_another_space()
    {
        var vault = Vault();
        vault.SaveApiServerCredential("Sales", "c-1", new ApiServerCredentialContainer("c-1", XDocument.Parse("<key />"), null));
        vault.SaveApiServerCredential("Sales EU", "c-2", new ApiServerCredentialContainer("c-2", XDocument.Parse("<key />"), null));

        Assert.Equal("c-1", Assert.Single(Vault().ReadAllApiServerCredentials("Sales")).Id);
    }
}
