/*
 * Publishes run session results and partial results to the dispatcher over FastLine. The two
 * result methods turn one or two input streams into a segmented body and a segment list with
 * SegmentedResultBody.Build. They then put that list into metadata with the space and table names
 * and upload the body and metadata together, returning the dispatcher's ticket. SavePartialData
 * sends its stream unchanged with only an id.
 */
using Morph.Agent.FastLine;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Agent.Services;

/// <summary>
/// Service for publishing run session results via FastLine.
/// </summary>
internal class RemoteRunSessionResultPublishingService : IRunSessionResultPublishingService
{
    private readonly IDispatcherRPCServicesProxyPool _agentDispatherRpcClientsPool;
    private readonly IDispatcherFastLineService _fastLineService;

    public RemoteRunSessionResultPublishingService(
        IDispatcherRPCServicesProxyPool agentDispatherRpcClientsPool,
        IDispatcherFastLineService fastLinePool)
    {
        _agentDispatherRpcClientsPool = agentDispatherRpcClientsPool;
        _fastLineService = fastLinePool;
    }

    public async Task<ResultTicket> PublishAsync(
        Stream dataStream,
        string spaceName,
        string tableName,
        CancellationToken cancellationToken)
    {
        // Even a plain result is sent as a segmented body with a single Full segment, so the
        // receiver parses every upload the same way.
        var (segments, bodyStream) = SegmentedResultBody.Build(
            new[] { new SegmentedResultBody.SegmentSource(ResultSegmentKind.Full, dataStream) });

        // The segment list returned by Build goes into the metadata, so the receiver can split the
        // body stream back into its segments.
        var metadata = new RunSessionResultMetadata
        {
            SpaceName = spaceName,
            TableName = tableName,
            Segments = segments,
        };

        return await _fastLineService.UploadRunSessionResultAsync(bodyStream, metadata, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ResultTicket> PublishWithPreviewAsync(
        Stream dataStream,
        Stream? previewStream,
        string spaceName,
        string tableName,
        CancellationToken cancellationToken)
    {
        // Without a preview the call falls back to the plain path, which sends a single Full
        // segment through UploadRunSessionResultAsync rather than the preview upload method.
        if (previewStream == null)
        {
            return await PublishAsync(dataStream, spaceName, tableName, cancellationToken).ConfigureAwait(false);
        }

        // The preview comes first and carries an explicit length read from previewStream.Length,
        // so the preview stream must support Length; the full segment is given no length.
        var (segments, bodyStream) = SegmentedResultBody.Build(new[]
        {
            new SegmentedResultBody.SegmentSource(ResultSegmentKind.Preview, previewStream, previewStream.Length),
            new SegmentedResultBody.SegmentSource(ResultSegmentKind.Full, dataStream),
        });

        var metadata = new RunSessionResultMetadata
        {
            SpaceName = spaceName,
            TableName = tableName,
            Segments = segments,
        };

        // The preview variant of the upload is used, even though the metadata shape matches the
        // plain path.
        return await _fastLineService.UploadRunSessionResultWithPreviewAsync(bodyStream, metadata, cancellationToken).ConfigureAwait(false);
    }

    public async Task SavePartialData(Stream stream, string id, CancellationToken cancellationToken)
    {
        // These null checks apply only to partial data; PublishAsync checks none of its arguments
        // here.
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        if (id == null)
            throw new ArgumentNullException(nameof(id));

        var metadata = new PartialResultMetadata { Id = id };

        var response = await _fastLineService.SavePartialResultAsync(stream, metadata, cancellationToken).ConfigureAwait(false);

        // Logs the id echoed in the response rather than the id that was sent.
        Loggers.Wcf.Debug("Partial result saved via FastLine: Id={Id}", response.Id);
    }
}
