/*
 * Caches file manager sessions per space, keyed first by the space's normalized name and then by
 * FileManagerSessionKey. Each space gets its own SpaceSessionRepository, created on first
 * registration. Its TTL dictionary gives every entry a 30-minute expiry and disposes a session
 * when the entry is removed by TTL. CreateNewSession only builds a session through the factory;
 * the session is cached only after RegisterNewSession. GetExistingSession looks a session up and
 * pushes its expiry 30 minutes ahead.
 */
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using System;
using System.Threading;
using Morph.Scheduler;
using System.Threading.Tasks;

/// <summary>
/// Maintains an index of space -> open file manager sessions 
/// </summary>
public class FileManagerSessionRepository : IFileManagerSessionRepository, IDisposable
{
    private readonly IFileManagerServiceFactory _fileManagerServiceFactory;
    /// <summary>
    /// Per-space repositories are created lazily in RegisterNewSession and kept until this
    /// repository is disposed.
    /// </summary>
    private readonly ConcurrentDictionary<string, SpaceSessionRepository> _repository = new(); // space_name -> SpaceSessionRepository

    class SpaceSessionRepository : IDisposable
    {
        /// <summary>
        /// Minutes added to DateTime.UtcNow to set an entry's expiry. For example, a session
        /// registered at time T expires at T plus 30 minutes unless it is read again through
        /// TryGetAndExtendSession.
        /// </summary>
        private const int _sessionTtl = 30;
        private TTLConcurrentDictionary<FileManagerSessionKey, FileManagerSession> _sessions;
        private static void RepositoryEntryCleanup(FileManagerSessionKey sessionId, FileManagerSession session)
        {
            session.Dispose();
        }

        public SpaceSessionRepository()
        {
            _sessions = new TTLConcurrentDictionary<FileManagerSessionKey, FileManagerSession>();
            // RepositoryEntryCleanup is registered as the TTL removal action, so an expired
            // session's engine and pool are released rather than just dropped.
            _sessions.SetTtlRemovalCleanupAction(RepositoryEntryCleanup);
        }

        public FileManagerSession AddOrUpdateSession(FileManagerSessionKey sessionKey, FileManagerSession session)
        {
            return _sessions.AddOrUpdate(sessionKey, session, DateTime.UtcNow.AddMinutes(_sessionTtl));
        }

        public FileManagerSession GetOrAddSession(FileManagerSessionKey sessionKey, FileManagerSession session)
        {
            // The returned instance may differ from the one passed in. The resolver compares
            // references and disposes its own session in that case.
            return _sessions.GetOrAdd(sessionKey, session, DateTime.UtcNow.AddMinutes(_sessionTtl));
        }

        public bool TryGetSession(FileManagerSessionKey sessionKey, out FileManagerSession session)
        {
            return _sessions.TryGetValue(sessionKey, out session);
        }

        public bool TryGetAndExtendSession(FileManagerSessionKey sessionKey, out FileManagerSession session)
        {
            var result = _sessions.TryGetValue(sessionKey, out session);
            if (result)
            {
                // A hit refreshes the expiry to now plus 30 minutes, so a session in regular use
                // does not lapse; the TryUpdate result is not checked.
                _sessions.TryUpdate(sessionKey, session, DateTime.UtcNow.AddMinutes(_sessionTtl));
            }
            return result;
        }

        public bool TryRemoveSession(FileManagerSessionKey sessionKey, out FileManagerSession session)
        {
            return _sessions.TryRemoveItem(sessionKey, out session);
        }

        public void Dispose()
        {
            _sessions.CleanupAll();
            _sessions.Dispose();
        }
    }

    public FileManagerSessionRepository(IFileManagerServiceFactory fileManagerSessionFactory)
    {
        if (fileManagerSessionFactory == null)
        {
            throw new ArgumentNullException(nameof(fileManagerSessionFactory));
        }

        _fileManagerServiceFactory = fileManagerSessionFactory;
    }

    /// <summary>
    /// Building engines is a heavyweight operation, so we cache them and reuse it to serve fast incomming REST requests.
    /// But again, there are risks such as memory usage given the big amount of connections. So we should consider
    /// some kind of expiration polcy: if there are no opened operations then this resources should be freed.
    /// </summary>
    public async Task<FileManagerSession> CreateNewSession(FileManagerSessionContext sessionContext, CancellationToken cancellationToken)
    {
        if (sessionContext == null)
        {
            throw new ArgumentNullException(nameof(sessionContext));
        }

        return await _fileManagerServiceFactory.CreateSession(sessionContext, cancellationToken);
    }

    public FileManagerSession RegisterNewSession(FileManagerSessionContext sessionContext, FileManagerSession session)
    {
        if (sessionContext == null)
        {
            throw new ArgumentNullException(nameof(sessionContext));
        }

        if (session == null)
        {
            throw new ArgumentNullException(nameof(session));
        }

        // The space name selects or creates that space's repository. The session is then added
        // under its key, and the instance that ends up registered is returned.
        return _repository
            .GetOrAdd(sessionContext.Space.NameNormalized, spaceName => new SpaceSessionRepository())
            .GetOrAddSession(sessionContext.SessionKey, session);
    }

    public FileManagerSession? GetExistingSession(FileManagerSessionContext sessionContext)
    {
        // Returns null when the space has no repository yet or the key is absent. A found session
        // has its expiry extended as a side effect.
        if (_repository.TryGetValue(sessionContext.Space.NameNormalized, out var spaceSessionRepositoryEntry))
        {
            if (spaceSessionRepositoryEntry.TryGetAndExtendSession(sessionContext.SessionKey,
                    out var sessionImplementation))
            {
                return sessionImplementation;
            }
        }

        return null;
    }

    public void Dispose()
    {
        // Disposes every per-space repository; the dictionary itself is not cleared.
        foreach (var entry in _repository)
        {
            entry.Value.Dispose();
        }
    }
}
