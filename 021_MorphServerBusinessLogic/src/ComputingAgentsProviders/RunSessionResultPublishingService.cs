using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// The server's side of result publishing (the in-process agent and the results agents upload to the
/// dispatcher): a result dataset goes into the result manager under the space's normalized name, with
/// the table name as its file name, and its result id is the ticket; a preview is kept as its child.
/// A part of a streamed response goes into the output mailbox of its token.
/// </summary>
public class RunSessionResultPublishingService : IRunSessionResultPublishingService
{
    private readonly ResultManagerService _resultManagerService;
    private readonly IRunSessionOutputStreamsStorage _outputStreamsStorage;

    public RunSessionResultPublishingService(ResultManagerService resultManagerService, IRunSessionOutputStreamsStorage outputStreamsStorage)
    {
        _resultManagerService = resultManagerService ?? throw new ArgumentNullException(nameof(resultManagerService));
        _outputStreamsStorage = outputStreamsStorage ?? throw new ArgumentNullException(nameof(outputStreamsStorage));
    }

    public async Task<ResultTicket> PublishAsync(Stream dataStream, string spaceName, string tableName, CancellationToken cancellationToken)
    {
        var resultId = await _resultManagerService.SaveResult(dataStream, tableName, SpaceBaseHelper.NormalizeName(spaceName), cancellationToken).ConfigureAwait(false);
        return new ResultTicket(resultId);
    }

    public async Task<ResultTicket> PublishWithPreviewAsync(Stream dataStream, Stream? previewStream, string spaceName, string tableName, CancellationToken cancellationToken)
    {
        if (previewStream == null)
            return await PublishAsync(dataStream, spaceName, tableName, cancellationToken).ConfigureAwait(false);

        var resultId = await _resultManagerService.SaveResultWithChild(dataStream, previewStream, tableName, tableName,
            SpaceBaseHelper.NormalizeName(spaceName), cancellationToken).ConfigureAwait(false);
        return new ResultTicket(resultId);
    }

    public Task SavePartialData(Stream stream, string id, CancellationToken cancellationToken) =>
        _outputStreamsStorage.Save(id, stream, cancellationToken);
}
