/*
 * Holds init-only settings for a named-pipe server: the pipe name and optional security, a
 * connection limit, chunk and buffer sizes, an optional inactivity timeout, and fault mapping and
 * serialization.
 */
using System.IO.Pipes;
using Morph.AgentContracts.Faults;

namespace Morph.AgentContracts.FastLine.Server;

public sealed class FastLineServerOptions
{
    public required string PipeName { get; init; }
    public PipeSecurity? PipeSecurity { get; init; }
    public int MaxConnections { get; init; } = -1;
    /// <summary>
    /// These defaults are 1 MiB here, then 256 KiB and 64 KiB below.
    /// </summary>
    public int ChunkSize { get; init; } = 1024 * 1024;
    public int PipeBufferSize { get; init; } = 256 * 1024;
    public int StreamReaderBufferSize { get; init; } = 64 * 1024;
    public TimeSpan? InactivityTimeout { get; init; } = TimeSpan.FromMinutes(5);
    public IFaultMapper FaultMapper { get; init; } = FastLineFaultMapper.Instance;
    public IFaultSerializer FaultSerializer { get; init; } = ProtobufFaultSerializer.Instance;
}
