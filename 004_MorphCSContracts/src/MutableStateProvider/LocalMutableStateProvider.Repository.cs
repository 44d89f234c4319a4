// The factory of the local mutable state provider over a connector repository, moved here unchanged out of
// LocalMutableStateProvider.cs (the provider itself builds; this piece waits on DataConnectorRepository).
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;

namespace Morph.CSContracts.MutableStateProvider
{
    public partial class LocalMutableStateProvider
    {
        /// <summary>
        /// Data methods rely on the repository, and only this factory sets it. Instances made with
        /// the public constructor have none.
        /// </summary>
        public static LocalMutableStateProvider ForSqliteRepository(DataConnectorRepository owner, RepositoryEncryptionService repositoryEncryptionService)
        {
            return new LocalMutableStateProvider()
            {
                repository = new(owner.FileName, repositoryEncryptionService)
            };
        }
    }
}
