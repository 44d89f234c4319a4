using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Reads space files through the computing agent the space resolves to: the path is mapped and checked
    /// by the agent, and the content is read through the agent's memory-mapped file handles where its file
    /// system offers them (a remote agent), else straight from the file (the in-process agent shares this
    /// process).
    /// </summary>
    public class ServerFileRetrieverService : IServerFileRetrieverService
    {
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly ISpaceCatalogServicesOrchestrator _catalogOrchestrator;

        public ServerFileRetrieverService(IComputingAgentResolvingService computingAgentResolvingService,
            ISpaceCatalogServicesOrchestrator catalogOrchestrator)
        {
            _computingAgentResolvingService = computingAgentResolvingService ?? throw new ArgumentNullException(nameof(computingAgentResolvingService));
            _catalogOrchestrator = catalogOrchestrator ?? throw new ArgumentNullException(nameof(catalogOrchestrator));
        }

        public Task<IFileRetrieval> GetServerFile(InitiatorContext initiatorContext, IServerSpace space, string path,
            string encodedTrackingId = null, string encodedItemType = null, CancellationToken token = default)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            return GetServerFile(initiatorContext, space, space.SpaceSettings.PublicFolder, path, null, null, token);
        }

        public async Task<IFileRetrieval> GetServerFile(InitiatorContext initiatorContext, IServerSpace space, string rootFolder,
            string path, string fileNameOverride, string secret, CancellationToken token)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("File path is required.", nameof(path));
            var agent = ResolveAgent(space);
            var physicalPath = await agent.FileSystem.MapPathAsync(rootFolder, path, token).ConfigureAwait(false);
            return await OpenAsync(agent, physicalPath, fileNameOverride, token).ConfigureAwait(false);
        }

        public async Task<IFileRetrieval> GetCatalogItemFile(InitiatorContext initiatorContext, IServerSpace space, Guid catalogItemId,
            string version, string result, CancellationToken token)
        {
            var physicalPath = await GetCatalogItemFilePhysicalPath(space, catalogItemId, token).ConfigureAwait(false);
            return await OpenAsync(ResolveAgent(space), physicalPath, null, token).ConfigureAwait(false);
        }

        public Task<string> GetServerFilePhysicalPathAsync(IServerSpace space, string path, CancellationToken token)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            return ResolveAgent(space).FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, path, token);
        }

        public async Task<string> GetCatalogItemFilePhysicalPath(IServerSpace space, Guid catalogItemId, CancellationToken token)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));
            // The item is read from the space's catalog repository, as SpaceCatalogService.GetItem reads it (that
            // service is out of the build).
            token.ThrowIfCancellationRequested();
            var entity = _catalogOrchestrator.GetRepository(space).Get(catalogItemId, CatalogRetrievalOptions.None).Item1
                         ?? throw new ItemNotFoundException($"Catalog item {catalogItemId} not found");
            // Only the items whose result is a file of the space carry a file path.
            var serverFilePath = entity.ResultDetail switch
            {
                CatalogStaticServerFileResult { FileSource: CatalogStaticServerFileResult.Source.Server } file => file.ServerFilePath,
                CatalogStaticDatasetResult dataset => dataset.ServerFilePath,
                _ => throw new InvalidOperationException($"Catalog item '{entity.DisplayName}' has no server file")
            };
            return await GetServerFilePhysicalPathAsync(space, serverFilePath, token).ConfigureAwait(false);
        }

        private IComputingAgent ResolveAgent(IServerSpace space)
        {
            return _computingAgentResolvingService.ResolveAgent(space)
                   ?? throw new InvalidOperationException($"No computing agent is available for space {space.NameNormalized}.");
        }

        private static async Task<IFileRetrieval> OpenAsync(IComputingAgent agent, string physicalPath, string fileNameOverride, CancellationToken token)
        {
            var fileInfo = await agent.FileSystem.GetFileInfoAsync(physicalPath, token).ConfigureAwait(false);
            if (fileInfo == null || !fileInfo.Exists)
            {
                throw new FileNotFoundException("File not found", physicalPath);
            }

            var retrieval = new ServerFileRetrieval(fileInfo);
            if (!string.IsNullOrEmpty(fileNameOverride))
            {
                retrieval.FileName = fileNameOverride;
            }

            return retrieval.OnGetStream(() => Task.FromResult(agent.FileSystem is ICanInteractViaMMF mmf && OperatingSystem.IsWindows()
                ? (Stream)new RemoteAgentMMFReadFileStream(physicalPath, mmf)
                : new FileStream(physicalPath, FileMode.Open, FileAccess.Read, FileShare.Read)));
        }
    }
}
