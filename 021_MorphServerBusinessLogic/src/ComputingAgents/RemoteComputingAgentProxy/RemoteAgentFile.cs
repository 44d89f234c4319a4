using System;
using System.IO;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

/// <summary>
/// A file of a remote agent's machine, as the agent described it; it keeps the agent file system it came
/// from.
/// </summary>
public sealed class RemoteAgentFile : AgentFileInfoBase
{
    private readonly FileMetadataDto _metadata;

    public RemoteAgentFile(AgentFileSystem fileSystem, FileMetadataDto metadata)
    {
        FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
    }

    public AgentFileSystem FileSystem { get; }

    public override bool Exists => _metadata.FileExists;

    public override string Name => _metadata.FileName;

    public override string FullName => _metadata.FullName;

    public override long? Length => _metadata.FileExists ? _metadata.FileSize : null;

    public override DateTime LastWriteTimeUtc => _metadata.LastWriteTimeUtc;

    public override bool IsHidden => _metadata.IsHidden;

    /// <summary>Read through the memory-mapped file handles of the agent it came from.</summary>
    public override Stream OpenRead() => new RemoteAgentMMFReadFileStream(FullName, FileSystem);
}
