/*
 * Reads and writes named repository settings inside an ExecuteInTransaction callback.
 */
namespace Morph.CSContracts.Encryption
{
    public interface IRepoMutatorTx
    {
        string GetSetting(string name);
        void SetSetting(string name, string value);
    }
}
