using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A space's shared connectors as a run session gets them, with the caching details of the
    /// repository they were read from (the caches compare its LastUpdated and RepositoryPath) and the
    /// runtime credential status of each connector.
    /// </summary>
    public class CachedDataConnectorCollection : DataConnectorCollection
    {
        internal readonly RepositoryCachingDetails cachingDetails;

        public CachedDataConnectorCollection(IEnumerable<DataConnectorBase> items, RepositoryCachingDetails cachingDetails, IReadOnlyDictionary<Guid, RuntimeConnectorCredentialStatus> runtimeCredentialStatuses)
            : base(items, runtimeCredentialStatuses)
        {
            this.cachingDetails = cachingDetails;
        }

        public RepositoryCachingDetails CachingDetails => this.cachingDetails;

        /// <summary>
        /// A copy with each connector cloned, so that a caller cannot change what a cache holds.
        /// </summary>
        public CachedDataConnectorCollection CloneCollection() =>
            new CachedDataConnectorCollection(this.Select(c => c.Clone()), this.cachingDetails, this.RuntimeCredentialStatuses);
    }
}
