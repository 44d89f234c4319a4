using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Moves data connectors from a space repository into the shared spaceless repository,
    /// deauthorising them in the source where the connector asks for it.
    /// </summary>
    public class SpacelessConnectorManager : ISpacelessConnectorManager
    {
        private readonly IServerCredentialVault _serverCredentialVault;
        private readonly ISpacelessRepository _spacelessRepository;
        private readonly RepositoryCryptoProviderFactory _repositoryCryptoProviderFactory;
        private readonly Morph.CSContracts.Util.IFreezerService _freezer;
        
        /// <summary>
        /// Semaphore used to guard the gaps during a move operation
        /// - first one belongs to source repository containing the found connector
        /// - second one belongs to the spaceless repository on which the connector is imported to.
        ///
        /// This way we ensure following:
        /// - source repository canot be opened for update during the process of moving - no other connector can be updated
        /// - if connector being moved is designed to update the source repository - no one else can update the source repository during the process of connector import
        /// - in case of source repository is update by the imported connector - no one can update the spaceless repository during the connector import process 
        /// 
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// One provider per normalised space name, cached so the repository is not reopened on
        /// every call.
        /// </summary>
        private readonly ConcurrentDictionary<string, SpaceSharedConnectorsProvider> _providerCache = new ConcurrentDictionary<string, SpaceSharedConnectorsProvider>();
        
        public SpacelessConnectorManager(
            IServerCredentialVault serverCredentialVault,
            ICryptor cryptor,
            ISpacelessRepository spacelessRepository,
            Morph.CSContracts.Util.IFreezerService freezer)
        {
            _repositoryCryptoProviderFactory = new RepositoryCryptoProviderFactory(cryptor);
            _serverCredentialVault = serverCredentialVault;
            _spacelessRepository = spacelessRepository;
            _freezer = freezer;
        }
        
        /// <summary>
        /// A cached provider is reused only while the space's repository file path is unchanged; if
        /// the path has moved, a new provider replaces it.
        /// </summary>
        private SpaceSharedConnectorsProvider GetConnectorProvider(IServerSpace serverSpace)
        {
            return _providerCache.AddOrUpdate(
                serverSpace.NameNormalized,
                spaceNameNormalized => new SpaceSharedConnectorsProvider(spaceNameNormalized, serverSpace.SpaceSettings.RepositoryFile, _repositoryCryptoProviderFactory, 
                    SharedConnectorsHelper.RetrieveRepositoryReadPassword(serverSpace, _serverCredentialVault)),
                (spaceNameNormalized, existing) => existing.RepositoryPath == serverSpace.SpaceSettings.RepositoryFile
                    ? existing
                    : new SpaceSharedConnectorsProvider(spaceNameNormalized, serverSpace.SpaceSettings.RepositoryFile, _repositoryCryptoProviderFactory, 
                        SharedConnectorsHelper.RetrieveRepositoryReadPassword(serverSpace, _serverCredentialVault))
                );
        }
        
        public async Task<MoveResult> ImportConnectorAsync(IServerSpace sourceSpace, Guid connectorId, CancellationToken token)
        {
            // The freezer wait for the source space comes before taking the semaphore, so a frozen
            // space does not hold the move lock while it waits.
            await _freezer.WaitAsync(sourceSpace.NameNormalized, token);
            // This semaphore is also taken by DeleteConnector, so imports and deletes on the
            // spaceless repository never overlap.
            await _semaphore.WaitAsync(token);

            try
            {
                var connectorProvider = GetConnectorProvider(sourceSpace);

                var sourceConnector = connectorProvider
                    .GetConnectorCollection()
                    .FirstOrDefault(c => c.Id == connectorId);

                if (sourceConnector is null)
                {
                    return MoveResult.ErrorConnectorNotFound;
                }

                // The connector is copied before it is deauthorised, so the spaceless copy keeps
                // the state it had before the source is changed.
                await _spacelessRepository.ImportConnectorAsync(sourceConnector, token );

                if (sourceConnector is IAuthorizeableDataConnector authConnector && authConnector.ShouldDeauthOnClone)
                {
                    await authConnector.DeauthorizeAsync(token);
                    try
                    {
                        // Writing the deauthorised connector back needs the source repository's
                        // write password; if that password is wrong, the import still counts as
                        // done but the source must be reauthorised by hand.
                        connectorProvider.UpdateConnectorDirect(sourceConnector, Microsoft.FSharp.Core.FSharpOption<string>.None);
                    }
                    catch (Morph.DataDrivers.RepositoryProviders.WrongWritePasswordException)
                    {
                        return MoveResult.NewOkNeedsManualReauthorization(sourceConnector.Id);
                    }
                    return MoveResult.NewOkDeauthorized(sourceConnector.Id);
                }

                return MoveResult.NewOkNoActionNeeded(sourceConnector.Id);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public Task<DataConnectorBase> GetImportedConnector(Guid connectorId, CancellationToken token)
        {
            return _spacelessRepository.GetConnectorAsync(connectorId, token);
        }
        
        public async Task<bool> DeleteConnector(Guid connectorId, CancellationToken token)
        {
            await _semaphore.WaitAsync(token);

            try
            {
                // True only when exactly one connector was removed; an unknown id gives false.
                return (await _spacelessRepository.DeleteConnectorAsync(connectorId, token))==1;
            }
            finally
            {
                _semaphore.Release();
            }
            
        }
    }
}
