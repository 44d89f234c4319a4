using System;
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// One lock per store key, made on first use (keys compare as paths do on this machine: case sensitive).
    /// </summary>
    public sealed class SyncReadWriteLockFactory : ISyncReadWriteLockFactory
    {
        private readonly ConcurrentDictionary<string, ISyncReadWriteLock> locks = new ConcurrentDictionary<string, ISyncReadWriteLock>(StringComparer.Ordinal);

        public ISyncReadWriteLock GetLock(string key) => this.locks.GetOrAdd(key, _ => new SyncReadWriteLock());
    }
}
