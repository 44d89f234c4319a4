/*
 * Runs setting changes inside a transaction callback, or reads one setting directly.
 */
namespace Morph.CSContracts.Encryption;

public interface IRepositoryEncryptionContainer
{
    void ExecuteInTransaction(Action<IRepoMutatorTx> action);

    string GetSetting_Unlocked(string readKey);
}
