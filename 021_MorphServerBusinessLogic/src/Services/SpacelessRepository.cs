/*
 * Keeps the one connector repository file that belongs to no space, at the path from the system
 * path resolver. The file is created or opened lazily on first use, and every public method awaits
 * EnsureInitialized before using the repository. Initialization is double-checked: the flag is
 * read once without the semaphore and again while holding it, so concurrent first calls create or
 * open the file only once. Inserts and deletes that need it use a write password hash computed
 * once when the instance is built.
 */
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System.Linq;
using Morph.Server.FSLogic;


namespace Morph.Server.BusinessLogic.Services
{
    public class SpacelessRepository : ISpacelessRepository
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Set only after Create or Open has returned. If either throws, the flag stays false and
        /// the next call tries again.
        /// </summary>
        private bool _initialized;

        private const string SpacelessReadPwd = "<SPACELESS_READ_PASSWORD>";
        private const string SpacelessWirtePwd = "<SPACELESS_WRITE_PASSWORD>";

        private readonly string _repoPath;
        /// <summary>
        /// Held only during initialization. Later inserts, selects and deletes do not take it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly string _spacelessWritePwdHash = StringUtil.GetPasswordHash(SpacelessWirtePwd);
        private readonly CSContracts.DataConnectors.DataConnectorRepository _repository = new DataConnectorRepository();

        public SpacelessRepository(ISystemPathResolver mappingService, IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _repoPath = mappingService.SpacelessRepoPath;
        }

        
        private async Task EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            await _semaphore.WaitAsync();

            try
            {
                // A caller that waited on the semaphore finds the flag already set by the caller
                // before it, and leaves without opening the file a second time.
                if (_initialized)
                {
                    return;
                }

                // A missing file is created with both the read and write passwords. An existing
                // file is opened with the read password only.
                if (!_fileSystem.File.Exists(_repoPath))
                {
                    _repository.Create(
                        _repoPath,
                        SpacelessReadPwd,
                        SpacelessWirtePwd);
                }
                else
                {
                    _repository.Open(_repoPath, SpacelessReadPwd);
                }

                _initialized = true;
            }
            finally
            {
                _semaphore.Release();
            }
        }


        public async Task ImportConnectorAsync(DataConnectorBase sourceConnector, CancellationToken token)
        {
            await EnsureInitialized();
            
            // The connector's mutable state is detached before it is inserted into this
            // repository.
            await sourceConnector.DetachMutableStateAsync(token);
            
            _repository.Insert(sourceConnector, _spacelessWritePwdHash, true);
        }

        public async Task<DataConnectorBase> GetConnectorAsync(Guid connectorId, CancellationToken token)
        {
            await EnsureInitialized();
            
            return _repository.Select(connectorId);
        }

        public async Task DeleteConnectorsExceptAsync(Guid connectorId, CancellationToken token)
        {
            await EnsureInitialized();
            
            // ToList takes a snapshot before deleting, so the repository is not changed while it
            // is being enumerated. For example, with connectors A, B and C and connectorId B, A
            // and C are deleted.
            foreach (var c in _repository.Select().Where(c => c.Id != connectorId).ToList())
            {
                _repository.Delete(c, _spacelessWritePwdHash);
            }
        }

        /// <summary>
        /// Returns 1 when a connector was found and deleted directly and 0 when none was found.
        /// SpacelessConnectorManager.DeleteConnector reports true only when the result is 1.
        /// </summary>
        public async Task<int> DeleteConnectorAsync(Guid connectorId, CancellationToken token)
        {
            await EnsureInitialized();
            var connector = _repository.Select(connectorId);

            if (connector is not null)
            {
                _repository.DeleteDirect(connector);
                return 1;
            }
            return 0;
        }
        
    }
}
