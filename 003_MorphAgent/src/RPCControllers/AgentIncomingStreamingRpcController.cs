/*
 * Receives client-streamed uploads on the agent and hands each one to its destination. Every
 * method first lets ChunkedStreamHelper.UnpackAsync turn the incoming chunk sequence into a
 * metadata object and a readable stream. It then disposes that stream with await using once the
 * work inside is done. Files are written to the path named in the metadata, and licenses and
 * datatype maps go to their injected providers. Projects are buffered in memory and stored in the
 * virtual project repository, and benchmark uploads are drained according to the requested sink
 * mode.
 */
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using ProtoBuf.Grpc;

namespace Morph.Agent.RPCControllers
{
    /// <summary>
    /// Client-streaming upload handler on the agent (Kestrel). Source and destination are open
    /// .NET streams.
    /// </summary>
    public class AgentIncomingStreamingRpcController : IAgentIncomingStreamingRPCController
    {
        /// <summary>
        /// Installs license streams; its validity result and message are echoed back to the caller.
        /// </summary>
        private readonly ILicenseAgentProvider _licenseAgentProvider;

        private readonly IDatatypesMapAgentProvider _datatypesMapAgentProvider;

        private readonly IVirtualProjectRepository _virtualProjectRepository;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="licenseAgentProvider"></param>
        /// <param name="datatypesMapAgentProvider"></param>
        public AgentIncomingStreamingRpcController(
            ILicenseAgentProvider licenseAgentProvider,
            IDatatypesMapAgentProvider datatypesMapAgentProvider,
            IVirtualProjectRepository virtualProjectRepository)
        {
            _licenseAgentProvider = licenseAgentProvider;
            _datatypesMapAgentProvider = datatypesMapAgentProvider;
            _virtualProjectRepository = virtualProjectRepository;
        }

        /// <inheritdoc />
        public async Task<FileUploadDataTransferResponseDto> UploadFileStream(
            IAsyncEnumerable<FileUploadChunk> stream,
            CallContext context = default)
        {
            var (metadata, fileStream) = await ChunkedStreamHelper
                .UnpackAsync<FileUploadChunk, FileUploadMetadata>(stream, context.CancellationToken);

            // Only this method and the benchmark upload require metadata. The license, datatype
            // map and project uploads discard it.
            if (metadata == null)
                throw new InvalidOperationException("First chunk must contain metadata.");
            var destFilePath =
                metadata.DestFilePath ??
                throw new InvalidOperationException("Destination file path is not specified in metadata.");

            await using (fileStream)
            {
                // FileMode.Create truncates an existing file at the path, and FileShare.None keeps
                // other handles out while writing. The 81920-byte buffer with useAsync lets the
                // async copy avoid blocking threads.
                await using var destination = new FileStream(
                    destFilePath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    81920,
                    useAsync: true);

                // The destination is declared inside the block, so it is disposed and flushed
                // before the source stream when the block exits.
                await fileStream.CopyToAsync(destination, context.CancellationToken);

                return new FileUploadDataTransferResponseDto
                {
                    DestFileName = destFilePath
                };
            }
        }

        /// <inheritdoc />
        public async Task<InstallLicenseDataTransferResponseDto> UploadLicenseStream(
            IAsyncEnumerable<LicenseUploadChunk> stream,
            CallContext context = default)
        {
            var (_, dataStream) = await ChunkedStreamHelper
                .UnpackAsync<LicenseUploadChunk, LicenseUploadMetadata>(stream, context.CancellationToken);

            await using (dataStream)
            {
                var licenseInstalledData = await _licenseAgentProvider
                    .InstallLicenseAsync(dataStream, context.CancellationToken);

                return new InstallLicenseDataTransferResponseDto
                {
                    IsValid = licenseInstalledData.IsValid,
                    Message = licenseInstalledData.Message
                };
            }
        }

        /// <inheritdoc />
        public async Task<UploadDatatypesMapTransferResponseDto> UploadDatatypesMapStream(
            IAsyncEnumerable<DatatypesMapChunk> stream,
            CallContext context = default)
        {
            var (_, dataStream) = await ChunkedStreamHelper
                .UnpackAsync<DatatypesMapChunk, DatatypesMapMetadata>(stream, context.CancellationToken);

            await using (dataStream)
            {
                // No result is inspected. The reply always says Installed once the install call
                // completes without throwing.
                await _datatypesMapAgentProvider
                    .InstallDatatypesMapAsync(dataStream, context.CancellationToken);

                return new UploadDatatypesMapTransferResponseDto
                {
                    Message = "Installed"
                };
            }
        }

        /// <inheritdoc />
        public async Task<UploadProjectDataTransferResponseDto> UploadProjectStream(
            IAsyncEnumerable<ProjectUploadChunk> stream,
            CallContext context = default)
        {
            var (_, uploaded) = await ChunkedStreamHelper
                .UnpackAsync<ProjectUploadChunk, ProjectUploadMetadata>(stream, context.CancellationToken);

            await using (uploaded)
            {
                // The whole project is copied into memory first, so memory use grows with the
                // upload size. Position must go back to 0 because the copy leaves the buffer at
                // its end, and resetting it lets Upload read the data from the start.
                using var buffer = new MemoryStream();
                await uploaded.CopyToAsync(buffer, context.CancellationToken);
                buffer.Position = 0;

                // Upload is synchronous, and the id it returns is what the caller receives as
                // ProjectId.
                var guid = _virtualProjectRepository.Upload(buffer);
                return new UploadProjectDataTransferResponseDto
                {
                    ProjectId = guid
                };
            }
        }

        /// <inheritdoc />
        public async Task<StreamTransferBenchmarkResultDto> UploadBenchmarkStream(
            IAsyncEnumerable<BenchmarkUploadChunk> stream,
            CallContext context = default)
        {
            var (metadata, dataStream) = await ChunkedStreamHelper
                .UnpackAsync<BenchmarkUploadChunk, BenchmarkUploadMetadata>(stream, context.CancellationToken);
            if (metadata == null)
                throw new InvalidOperationException("First chunk must contain metadata.");

            // Unknown counts as an unset mode, so the upload is refused before the stream is
            // drained.
            if (metadata.SinkMode == StreamTransferBenchmarkSinkModeDto.Unknown)
                throw new InvalidOperationException("BenchmarkUploadMetadata.SinkMode is required.");

            await using (dataStream)
            {
                // The drain is awaited inside the using block so the stream stays open until it
                // finishes. Returning the task without awaiting it would dispose the stream too
                // early.
                return await Benchmarks.BenchmarkStreamDrain
                    .ConsumeAsync(dataStream, metadata.SinkMode, context.CancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
