using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Scheduler;
using Morph.CSContracts.Logging;
using Morph.FSContracts.RunEnvironments;


namespace Morph.Server.BusinessLogic.AgentSdk.FastLine
{
	/// <summary>
	/// Handles catalog computation-result downloads.
	/// </summary>
	/// <remarks>
	/// The wire payload carries result id, space name, and serialized initiator context descriptor.
	/// The metadata carries lookup outcome and transfer metadata.
	/// </remarks>
	[FastLineOperation("CatalogResultDataset")]
	public sealed class CatalogResultDatasetDownloadHandler : IFastLineDownloadHandler
	{
		private readonly IResultManagerService _resultManagerService;
		private readonly IInitiatorContextResolver _initiatorContextResolver;
		private readonly IServerLogger _serverLogger;

		/// <summary>
		/// Initializes a new instance of the <see cref="CatalogResultDatasetDownloadHandler" /> class.
		/// </summary>
		/// <param name="resultManagerService">The result manager service.</param>
		/// <param name="initiatorContextResolver">The initiator context resolver.</param>
		/// <param name="serverLogger">The server logger.</param>
		public CatalogResultDatasetDownloadHandler(
			IResultManagerService resultManagerService,
			IInitiatorContextResolver initiatorContextResolver,
			IServerLogger serverLogger)
		{
			_resultManagerService = resultManagerService;
			_initiatorContextResolver = initiatorContextResolver;
			_serverLogger = serverLogger;
		}

		/// <summary>
		/// Produces a downloadable FastLine response for one catalog result.
		/// </summary>
		/// <param name="metadata">The transport metadata. Not used by this handler.</param>
		/// <param name="requestPayload">The serialized catalog result download request payload.</param>
		/// <param name="context">The FastLine connection context. Not used by this handler.</param>
		/// <param name="ct">The cancellation token.</param>
		/// <returns>The FastLine download response with outcome metadata.</returns>
		public async Task<DownloadResponse> HandleAsync(StreamMetadata metadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct)
		{
			var request = RequestSerializer.Deserialize<CatalogResultDatasetDownloadRequestDto>(requestPayload)
				?? throw new InvalidOperationException("CatalogResultDatasetDownloadRequest is required");

			if (string.IsNullOrWhiteSpace(request.SpaceName)) throw new ArgumentException("Space name is required.");
			if (string.IsNullOrWhiteSpace(request.ResultId)) throw new ArgumentException("Result ID is required.");

			var normalizedSpaceName = SpaceBaseHelper.NormalizeName(request.SpaceName);

			if (string.IsNullOrEmpty(request.InitiatorContextDescriptor))
			{
				throw new ArgumentException("InitiatorContextDescriptor is required.");
			}
			var descriptor = InitiatorContextDescriptor.Deserialize(request.InitiatorContextDescriptor);
			var initiatorContext = _initiatorContextResolver.Resolve(descriptor);

			CatalogResultContainer? container = null;

			try
			{
				container = await _resultManagerService.GetResult(
					initiatorContext, request.ResultId, normalizedSpaceName, ct);

				if (container.IsNotFound)
				{
					var notFoundMetadata = new CatalogResultDatasetDownloadMetadataDto
					{
						IsNotFound = true,
						ErrorMessage =
							"Computation result was not found in result manager. It may have expired or may be deleted."
					};

					return DownloadResponse.Create(
						new StreamMetadata { ExpectedSize = 0 },
						Stream.Null,
						notFoundMetadata);
				}

				var metadataDto = new CatalogResultDatasetDownloadMetadataDto
				{
					IsNotFound = false,
					DefaultFileName = container.DefaultFileName,
					EstimatedSize = container.EstimatedSize
				};

				var streamMetadata = new StreamMetadata
				{
					ExpectedSize = container.EstimatedSize
				};

				Loggers.Wcf.Information("Serving catalog result dataset: ResultId={ResultId}, Space={SpaceName}, Size={Size}",
					request.ResultId, normalizedSpaceName, container.EstimatedSize);

				var owningStream = new OwningStream(
					container.ResultStream,
					container,
					ct,
					ex => _serverLogger.LogDebug(
						"Download cancelled for catalog result '" + request.ResultId + "' during finalization: " + ex.Message));

				// ownership has been successfully transferred to OwningStream
				container = null;
				return DownloadResponse.Create(streamMetadata, owningStream, metadataDto);
			}
			finally
			{
				if (container != null)
				{
					try { container.Dispose(); }
					catch (Exception ex) when (ct.IsCancellationRequested)
					{
						_serverLogger.LogDebug(
							"Download cancelled for catalog result '" + request.ResultId + "' during finalization: " + ex.Message);
					}
					catch (Exception ex) { _serverLogger.LogException(ex, "Failed to finalize catalog result dataset '" + request.ResultId + "'."); }
				}
			}
		}
	}
}
