using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileTransfer.SessionPool;

/// <summary>
/// session pool
/// </summary>
public interface IFileSessionPool : IDisposable
{
    /// <summary>
    /// gets or opens session
    /// </summary>
    /// <param name="identity">identity</param>
    /// <param name="version">version</param>
    /// <param name="shard">shard name, markers from the file. can be null</param>
    /// <param name="commandContext"></param>
    /// <param name="openSession">session opened </param>
    /// <param name="token">interruption</param>
    /// <returns></returns>
    Task<FileTransferSession> GetOrOpenSession(string identity, string version, string shard, FileTransferCommandContextBase commandContext, OpenSessionDelegate openSession, CancellationToken token);
}
