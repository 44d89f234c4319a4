using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RepositoryProviders;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// The shared connectors of one space, kept in the space's repository file (a
    /// <see cref="DataConnectorRepository"/>), opened with the space's read password. Write
    /// operations take the write password hash the client sends; None stands for a repository
    /// made without a write password.
    /// </summary>
    public sealed partial class SpaceSharedConnectorsProvider
    {
        private readonly object _sync = new object();
        private readonly IDataConnectorBaseSerializer _serializer = new DataConnectorBaseSerializer();
        private readonly FSharpOption<string> _readPassword;
        private DataConnectorRepository _repository;

        public SpaceSharedConnectorsProvider(string spaceNameNormalized, string repositoryPath, FSharpOption<string> readPassword)
        {
            SpaceNameNormalized = spaceNameNormalized;
            RepositoryPath = repositoryPath;
            _readPassword = readPassword;
        }

        public string SpaceNameNormalized { get; }

        public string RepositoryPath { get; }

        /// <summary>When the connectors were last read or written through this provider (UTC).</summary>
        public DateTime LastUpdated { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Creates a new repository file, with no read password and the given write password (none
        /// when empty).
        /// </summary>
        public static void CreateRepository(string repositoryPath, string writePassword)
        {
            new DataConnectorRepository().Create(repositoryPath, null, string.IsNullOrEmpty(writePassword) ? null : writePassword);
        }

        /// <summary>Whether the read password opens the repository file.</summary>
        public static bool IsReadPasswordValid(string repositoryPath, FSharpOption<string> readPassword)
        {
            try
            {
                new DataConnectorRepository().Open(repositoryPath, readPassword?.Value);
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private DataConnectorRepository Repository
        {
            get
            {
                if (_repository == null)
                {
                    var repository = new DataConnectorRepository();
                    try
                    {
                        repository.Open(RepositoryPath, _readPassword?.Value);
                    }
                    catch (CryptographicException)
                    {
                        throw new WrongReadPasswordException($"Unable to open the repository '{RepositoryPath}' with the read password of the space");
                    }

                    _repository = repository;
                }

                return _repository;
            }
        }

        /// <summary>Whether writing needs a write password (the repository was made with one).</summary>
        public bool IsWritePasswordRequired
        {
            get { lock (_sync) return !Repository.IsWritePasswordValid(null); }
        }

        public bool IsWritePasswordValid(FSharpOption<string> writePasswordHash)
        {
            lock (_sync) return Repository.IsWritePasswordValid(writePasswordHash?.Value);
        }

        /// <summary>The stored connectors, each with the time its row was last written.</summary>
        public List<DataConnectorBase> GetConnectorCollection()
        {
            lock (_sync)
            {
                var lastUpdates = Repository.SelectLastUpdates();
                var connectors = Repository.Select();
                foreach (var connector in connectors)
                {
                    connector.DataConnectorMetadata = new DataConnectorMetadata(lastUpdates.TryGetValue(connector.Id, out var lastUpdate) ? lastUpdate : DateTime.MinValue);
                }

                LastUpdated = DateTime.UtcNow;
                return connectors;
            }
        }

        public List<SharedConnector> GetSharedConnectors() =>
            GetConnectorCollection().Select(x => RepositoryProviderHelper.ToSharedConnector(x, _serializer)).ToList();

        /// <summary>Adds a connector under the record id; an id that is taken is refused.</summary>
        public SharedConnector AddConnector(SerializedConnectorData connectorData, Guid recordId, FSharpOption<string> writePasswordHash)
        {
            lock (_sync)
            {
                if (Repository.Select(recordId) != null)
                {
                    throw new AlreadyExistsException($"Connector '{recordId}' already exists");
                }

                Write(_serializer.ToDataConnector(connectorData, recordId), writePasswordHash);
                return Find(recordId);
            }
        }

        /// <summary>
        /// Replaces a stored connector; the caller's <paramref name="lastUpdated"/> must be the
        /// time of the stored row (to the second), else the caller has to read the connectors again.
        /// </summary>
        public SharedConnector UpdateConnector(SerializedConnectorData connectorData, Guid recordId, DateTime lastUpdated, FSharpOption<string> writePasswordHash)
        {
            lock (_sync)
            {
                var stored = Find(recordId) ?? throw new RecordNotFoundException($"Connector '{recordId}' not found");
                if (!SameSecond(stored.LastUpdated, lastUpdated))
                {
                    throw new ResyncRequiredException();
                }

                Write(_serializer.ToDataConnector(connectorData, recordId), writePasswordHash);
                return Find(recordId);
            }
        }

        /// <summary>Writes a connector as it is, replacing the stored one of its id.</summary>
        public void UpdateConnectorDirect(DataConnectorBase connector, FSharpOption<string> writePasswordHash)
        {
            lock (_sync) Write(connector, writePasswordHash);
        }

        public void DeleteConnector(Guid recordId, DateTime lastUpdated, FSharpOption<string> writePasswordHash)
        {
            lock (_sync)
            {
                var stored = Find(recordId) ?? throw new RecordNotFoundException($"Connector '{recordId}' not found");
                if (!SameSecond(stored.LastUpdated, lastUpdated))
                {
                    throw new ResyncRequiredException();
                }

                if (!Repository.IsWritePasswordValid(writePasswordHash?.Value))
                {
                    throw new WrongWritePasswordException("Wrong write password");
                }

                Repository.DeleteDirect(Repository.Select(recordId));
                LastUpdated = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Puts the write key under the new write password (none when None) once the old one opens it;
        /// both are given as typed and hashed as the repository file keeps them.
        /// </summary>
        public void ChangeWritePassword(FSharpOption<string> oldPassword, FSharpOption<string> newPassword)
        {
            lock (_sync)
            {
                var oldHash = string.IsNullOrEmpty(oldPassword?.Value) ? null : StringUtil.GetPasswordHash(oldPassword.Value);
                if (!Repository.IsWritePasswordValid(oldHash))
                {
                    throw new WrongWritePasswordException("Wrong write password");
                }

                Repository.ChangeWritePassword(oldHash, string.IsNullOrEmpty(newPassword?.Value) ? null : StringUtil.GetPasswordHash(newPassword.Value));
                LastUpdated = DateTime.UtcNow;
            }
        }

        // The clients send the time back as they write it ("s" format: whole seconds), not as the list gave it.
        private static bool SameSecond(DateTime stored, DateTime sent) => stored.Ticks / TimeSpan.TicksPerSecond == sent.Ticks / TimeSpan.TicksPerSecond;

        private SharedConnector Find(Guid recordId) =>
            GetConnectorCollection().Where(x => x.Id == recordId).Select(x => RepositoryProviderHelper.ToSharedConnector(x, _serializer)).FirstOrDefault();

        private void Write(DataConnectorBase connector, FSharpOption<string> writePasswordHash)
        {
            if (!Repository.IsWritePasswordValid(writePasswordHash?.Value))
            {
                throw new WrongWritePasswordException("Wrong write password");
            }

            Repository.Insert(connector, writePasswordHash?.Value, true);
            LastUpdated = DateTime.UtcNow;
        }
    }
}
