/*
 * Declares acquiring an async, cancellable lock for a server space, which is handed back as an
 * IDisposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ITasksLock
{
    Task<IDisposable> LockAsync(IServerSpace serverSpace, CancellationToken cancellationToken);
}
