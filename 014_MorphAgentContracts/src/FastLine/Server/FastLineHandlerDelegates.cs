using System.Buffers;
using Morph.AgentContracts.Faults;
using ProtoBuf.Meta;

namespace Morph.AgentContracts.FastLine.Server;
#region Delegates

/// <summary>
/// Handler for incoming upload streams (client uploading to server).
/// </summary>
/// <param name="metadata">Stream metadata from the upload frame.</param>
/// <param name="dataStream">The incoming data stream.</param>
/// <param name="context">The FastLine connection context.</param>
/// <param name="ct">Cancellation token.</param>
/// <returns>A task resulting in the upload response.</returns>
public delegate Task<UploadResponse> UploadHandler(
    StreamMetadata metadata, byte[] requestPayload, Stream dataStream, FastLineConnectionContext context, CancellationToken ct);

/// <summary>
/// Handler for outgoing download stream requests (client requesting a stream from server).
/// </summary>
/// <param name="requestMetadata">Metadata for the requested stream.</param>
/// <param name="context">The FastLine connection context.</param>
/// <param name="ct">Cancellation token.</param>
/// <returns>A task resulting in the download response.</returns>
public delegate Task<DownloadResponse> DownloadRequestHandler(
    StreamMetadata requestMetadata, byte[] requestPayload, FastLineConnectionContext context, CancellationToken ct);
#endregion
