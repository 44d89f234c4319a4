/*
 * Turns a secret into a ProtectedDataRecord and back, under a given protection scope.
 */
namespace Morph.CSContracts.Encryption.Protectors
{
    public interface IVaultRecordProtector
    {
        ProtectedDataRecord Protect(string secret, VaultProtectionScope scope);
        string Unprotect(ProtectedDataRecord record, VaultProtectionScope scope);
    }
}
