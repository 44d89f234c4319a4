/*
 * Pairs a session-level read/write lock with a database connection string, so code that opens
 * connections can share both through one object.
 */
using Microsoft.Extensions.Logging;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess;

public class DbSession
{
    internal ISyncReadWriteLock @lock;
    internal string connectionString;

    public DbSession(
        ILogger<MetaDbAccess> logger,
        ISyncReadWriteLock sessionLevelLock,
        string connectionString
    )
    {
        @lock = sessionLevelLock;
        this.connectionString = connectionString;
    }
}
