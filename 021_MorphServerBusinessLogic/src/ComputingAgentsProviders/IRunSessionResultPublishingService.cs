using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Publishes a run session's result dataset into the space's result store and returns its ticket.
/// </summary>
public interface IRunSessionResultPublishingService
{
    Task<ResultTicket> PublishAsync(Stream dataStream, string spaceName, string tableName, CancellationToken cancellationToken);

    /// <summary>
    /// With a null preview this is a plain publish.
    /// </summary>
    Task<ResultTicket> PublishWithPreviewAsync(Stream dataStream, Stream? previewStream, string spaceName, string tableName, CancellationToken cancellationToken);

    /// <summary>
    /// Uploads one part of a streamed response under the output mailbox token it belongs to.
    /// </summary>
    Task SavePartialData(Stream stream, string id, CancellationToken cancellationToken);
}
