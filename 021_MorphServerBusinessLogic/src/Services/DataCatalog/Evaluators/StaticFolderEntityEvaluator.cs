/*
 * Turns a folder catalog asset into an instruction to open it. Server folders become
 * OpenServerFolder with only the path. Connector-backed folders become OpenRemoteFolder with the
 * entity id, path, connector name and a partition name resolved by IPartitionEvaluator, using the
 * entity's ConnectorPartitionConfiguration when one is present. Embedding always throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public class StaticFolderEntityEvaluator : ICatalogEntityEvaluator<CatalogFolderResult>
    {
        private readonly IPartitionEvaluator _partitionEvaluator;
        
        public StaticFolderEntityEvaluator(IPartitionEvaluator partitionEvaluator)
        {
            _partitionEvaluator = partitionEvaluator;
        }

        public async Task<CatalogEvaluatedEntity> EvaluateAsync(IServerSpace space, CatalogEntity entity, CatalogFolderResult assetResult, CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (assetResult == null)
                throw new ArgumentNullException(nameof(assetResult));
            // The server branch returns before any connector lookup, so server folders never fail
            // on connector or partition errors.
            if (assetResult.FolderSource == CatalogFolderResult.Source.Server)
            {
                return new CatalogEvaluatedEntity.OpenServerFolder()
                {
                    Path = assetResult.FolderPath
                };
            }
            // A missing or differently typed configuration becomes null, leaving the partition
            // choice entirely to the connector and its location.
            var configuration = entity.Configuration as ConnectorPartitionConfiguration;
            // The result can be a name, an empty string for a root partition, or null when there
            // is no connector or the location has no partitions; unknown, mismatched or
            // unsupported connectors throw here.
            var partitionName = await _partitionEvaluator.GetPartitionNameAsync(
                space, assetResult.ConnectorName, configuration?.PartitionName, configuration?.ExpectedConnectorType, token);
            return new CatalogEvaluatedEntity.OpenRemoteFolder()
            {
                Id = entity.Id,
                Path = assetResult.FolderPath,
                Connector = assetResult.ConnectorName,
                PartitionName = partitionName
            };
        }

        public Task<CatalogEvaluatedEntity> EvaluateEmbeddedAsync(IServerSpace space, Guid itemId, CatalogFolderResult assetResult, CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            // Throws synchronously rather than returning a faulted Task.
            throw new InvalidOperationException("Static folder assets cannot be embedded");
        }
    }
}
