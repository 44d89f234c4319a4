/*
 * A chunk pairs bytes with metadata whose TotalSize is nullable.
 */
namespace Morph.AgentContracts.Grpc.Streaming;

public interface IChunkedResponse<out TMetadata> where TMetadata : IHasTotalSize
{
    TMetadata Metadata { get; }
    byte[] Data { get; }
}

public interface IHasTotalSize
{
    long? TotalSize { get; set; }
}
