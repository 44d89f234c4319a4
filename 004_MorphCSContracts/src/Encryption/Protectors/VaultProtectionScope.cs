/*
 * Selects the scope a vault record is protected under: machine, user or master key.
 */
namespace Morph.CSContracts.Encryption.Protectors
{
    public enum VaultProtectionScope
    {
        LocalMachine = 0,
        CurrentUser = 1,
        MasterKey = 2
    }
}
