/*
 * Serializes work per server space: LockAsync waits for the AsyncNamedLock entry keyed by the
 * space's NameNormalized and returns its IDisposable handle. Spaces with equal normalized names
 * share one lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services;

public class TasksLock : ITasksLock
{
    private readonly AsyncNamedLock<string> _locks = new AsyncNamedLock<string>();

    public async Task<IDisposable> LockAsync(IServerSpace serverSpace, CancellationToken cancellationToken)
    {
        return await _locks.LockAsync(serverSpace.NameNormalized, cancellationToken);
    }
}
