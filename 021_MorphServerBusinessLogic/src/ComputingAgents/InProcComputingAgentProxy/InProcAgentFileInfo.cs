using System;
using System.IO;
using System.IO.Abstractions;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy;

/// <summary>
/// A file of the server's machine as the in-process agent hands it on; a file that is not there has
/// no length.
/// </summary>
internal sealed class InProcAgentFile : AgentFileInfoBase
{
    private readonly IFileInfo _file;

    public InProcAgentFile(IFileInfo file)
    {
        _file = file ?? throw new ArgumentNullException(nameof(file));
    }

    public override bool Exists => _file.Exists;

    public override string Name => _file.Name;

    public override string FullName => _file.FullName;

    public override long? Length => _file.Exists ? _file.Length : null;

    public override DateTime LastWriteTimeUtc => _file.LastWriteTimeUtc;

    public override bool IsHidden => _file.Exists && (_file.Attributes & FileAttributes.Hidden) != 0;

    public override Stream OpenRead() => _file.OpenRead();
}

/// <summary>
/// A folder of the server's machine as the in-process agent hands it on; for a folder that is not
/// there the flags and times keep their defaults.
/// </summary>
internal sealed class InProcAgentDirectoryInfo : AgentDirectoryInfoBase
{
    public InProcAgentDirectoryInfo(IDirectoryInfo directory)
    {
        if (directory == null) throw new ArgumentNullException(nameof(directory));
        Exists = directory.Exists;
        Name = directory.Name;
        FullName = directory.FullName;
        if (!Exists)
            return;
        IsReadOnly = (directory.Attributes & FileAttributes.ReadOnly) != 0;
        IsHidden = (directory.Attributes & FileAttributes.Hidden) != 0;
        CreationTimeUtc = directory.CreationTimeUtc;
        LastAccessTimeUtc = directory.LastAccessTimeUtc;
        LastWriteTimeUtc = directory.LastWriteTimeUtc;
    }
}
