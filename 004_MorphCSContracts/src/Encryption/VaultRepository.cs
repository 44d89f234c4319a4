namespace Morph.CSContracts.Encryption;

/// <summary>
/// File names of the credential vault's database.
/// </summary>
public static class VaultRepository
{
    /// <summary>
    /// The name an older version gave the vault database file; CredentialVault moves such a file to
    /// VaultDatabase.sqlite.
    /// </summary>
    public const string LegacyRepositoryFileName = "VaultRepository.sqlite";
}
