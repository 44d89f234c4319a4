using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStateProvider;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// The mutable states of the space's connectors, kept beside them in the repository file (as the
    /// mutable state service of the spaces opens them).
    /// </summary>
    public sealed partial class SpaceSharedConnectorsProvider
    {
        private LocalMutableStateProvider _mutableStateProvider;

        /// <summary>
        /// The crypto provider factory serves repository files older than version 4 only (see
        /// DataConnectorRepository.Create), which the repository of this provider does not open.
        /// </summary>
        public SpaceSharedConnectorsProvider(string spaceNameNormalized, string repositoryPath,
            RepositoryCryptoProviderFactory repositoryCryptoProviderFactory, FSharpOption<string> readPassword)
            : this(spaceNameNormalized, repositoryPath, readPassword)
        {
        }

        /// <summary>
        /// One provider per repository opened with the read password of the space; it is made at the first call.
        /// </summary>
        public LocalMutableStateProvider GetMutableStateProvider()
        {
            lock (_sync)
            {
                return _mutableStateProvider ??= LocalMutableStateProvider.ForSqliteRepository(Repository, new RepositoryEncryptionService());
            }
        }
    }
}
