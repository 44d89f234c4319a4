/*
 * Serves the FastLine File operation in both directions: one handler opens a local file and hands
 * its stream back as a download, and the other writes an incoming stream to a path named in the
 * request. Both read their instructions from a serialized request payload and throw
 * InvalidOperationException when the payload or its path is missing.
 */
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.RPCModels;
using Morph.Agent.Model;
using Microsoft.Extensions.Options;
using System.Buffers;
using System.IO;

namespace Morph.Agent.FastLine;

/// <summary>
/// FastLine daemon handler for serving file downloads over named pipe.
/// Streams file content directly from disk — zero extra memory allocation.
/// </summary>
[FastLineOperation("File")]
public sealed class FileDownloadHandler : IFastLineDownloadHandler
{
    /// <summary>
    /// All the work is synchronous, so the result is wrapped in an already completed task.
    /// </summary>
    public Task<DownloadResponse> HandleAsync(
        StreamMetadata metadata,
        byte[] requestPayload,
        FastLineConnectionContext context,
        CancellationToken ct)
    {
        var request = RequestSerializer.Deserialize<FileDownloadRequest>(requestPayload)
            ?? throw new InvalidOperationException("FileDownloadRequest is required");
        string filePath = request.FilePath ?? throw new InvalidOperationException("FileDownloadRequest.FilePath is required");

        // Existence is checked before opening, and the header size is the file length measured at
        // this moment.
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"File not found: {filePath}", filePath);

        var fileInfo = new FileInfo(filePath);

        var header = new StreamMetadata
        {
            ExpectedSize = fileInfo.Length,
        };

        // Only the bare file name is sent back, not the directory.
        var responsePayload = new FileDownloadResponse
        {
            FileName = fileInfo.Name
        };

        // The stream is not disposed here but handed over inside the DownloadResponse, and
        // FileShare.Read lets other readers open the file meanwhile.
        var stream = new FileStream(
            filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            bufferSize: 65536,
            options: FileOptions.SequentialScan | FileOptions.Asynchronous);

        return Task.FromResult(DownloadResponse.Create(header, stream, responsePayload));
    }
}

/// <summary>
/// FastLine daemon handler for receiving file uploads over named pipe.
/// Writes incoming stream to disk asynchronously with pooled buffers.
/// </summary>
[FastLineOperation("File")]
public sealed class FileUploadHandler : IFastLineUploadHandler
{
    public async Task<UploadResponse> HandleAsync(
        StreamMetadata metadata,
        byte[] requestPayload,
        Stream dataStream,
        FastLineConnectionContext context,
        CancellationToken ct)
    {
        var request = RequestSerializer.Deserialize<FileUploadMetadata>(requestPayload)
            ?? throw new InvalidOperationException("FileUpload request is required");

        string destPath = request.DestFilePath ?? throw new InvalidOperationException("FileUpload.DestFilePath is required");

        // FileMode.Create truncates an existing file at destPath, and FileShare.None keeps others
        // from opening it until this method ends.
        await using FileStream fileStream = new(
            destPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 65536,
            useAsync: true);

        await dataStream.CopyToAsync(fileStream, 65536, ct);

        // DestFileName carries the full destination path exactly as given in the request.
        return UploadResponse.From(new FileUploadDataTransferResponseDto
        {
            DestFileName = destPath,
        });
    }
}
