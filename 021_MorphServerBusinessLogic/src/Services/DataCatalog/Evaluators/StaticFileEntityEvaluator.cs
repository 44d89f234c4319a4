/*
 * Turns a static file catalog asset into an instruction to open it. Files stored on the server
 * become OpenServerFile with just the path. Files behind a connector become OpenRemoteFile,
 * carrying the entity id, path, connector name and a partition name that IPartitionEvaluator works
 * out from the entity's ConnectorPartitionConfiguration. Embedding always throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public class StaticFileEntityEvaluator : ICatalogEntityEvaluator<CatalogStaticServerFileResult>
    {
        private readonly IPartitionEvaluator _partitionEvaluator;
        
        public StaticFileEntityEvaluator(IPartitionEvaluator partitionEvaluator)
        {
            _partitionEvaluator = partitionEvaluator;
        }

        public async Task<CatalogEvaluatedEntity> EvaluateAsync(
            IServerSpace space, CatalogEntity entity, CatalogStaticServerFileResult assetResult, 
            CatalogEvaluateAssetParameter[] overrideParameters,
            CancellationToken token)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (assetResult == null)
                throw new ArgumentNullException(nameof(assetResult));
            // Server-hosted files need no connector or partition, so they return early without
            // calling the partition evaluator.
            if (assetResult.FileSource == CatalogStaticServerFileResult.Source.Server)
            {
                return new CatalogEvaluatedEntity.OpenServerFile()
                {
                    Path = assetResult.ServerFilePath,
                };
            }
            // A configuration of any other type, or none, gives null, so neither a configured
            // partition name nor an expected connector type is passed on.
            var configuration = entity?.Configuration as ConnectorPartitionConfiguration;
            // The partition evaluator returns a non-blank configured name as-is. Otherwise it
            // returns null when there is no connector name, or the connector's default partition,
            // or an empty string for a partitioned location with a root partition, or null when
            // the location has no partitions. It throws when the connector is missing, of the
            // wrong type, or unsupported.
            string partitionName = await _partitionEvaluator.GetPartitionNameAsync(
                space, assetResult?.ConnectorName, configuration?.PartitionName, configuration?.ExpectedConnectorType, token);
            return new CatalogEvaluatedEntity.OpenRemoteFile()
            {
                Id = entity.Id,
                Path = assetResult.ServerFilePath,
                Connector = assetResult.ConnectorName,
                PartitionName = partitionName,
            };
        }

        public Task<CatalogEvaluatedEntity> EvaluateEmbeddedAsync(IServerSpace space, Guid itemId, CatalogStaticServerFileResult assetResult, 
            CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            // Throws synchronously instead of returning a faulted Task, so the exception surfaces
            // at the call itself.
            throw new InvalidOperationException("Static file assets cannot be embedded");
        }
    }
}
