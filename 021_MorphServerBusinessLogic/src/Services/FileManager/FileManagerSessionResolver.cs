/*
 * Resolves a file manager session for a request and runs a caller's action against it, reusing
 * cached sessions where allowed. ResolveSession takes a cached session from the repository or
 * builds a new one. ExecuteWithResolvedSessionInternal then registers reusable sessions and picks
 * either the session's default location or a freshly opened copy. It runs the action and, in a
 * finally block, closes any copy and disposes sessions that must not be kept. Both public
 * overloads go through that one internal method.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using Morph.DataDrivers.FileManager;

using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileManager.Locations;

/// <summary>
/// Utility class wrapping logic which resolves FileManagerSessions centered around session pooling across two REST rounds
/// </summary>
public class FileManagerSessionResolver : IFileManagerSessionResolver
{
    private readonly IFileManagerSessionRepository _sessionRepository;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sessionRepository">space session index</param>
    /// <exception cref="ArgumentNullException"></exception>
    public FileManagerSessionResolver(IFileManagerSessionRepository sessionRepository)
    {
        if (sessionRepository == null)
        {
            throw new ArgumentNullException(nameof(sessionRepository));
        }

        _sessionRepository = sessionRepository;
    }

    /// <summary>
    /// Reuse is refused only for a PrincipalHost location when the request is not for browsing. For
    /// example, PrincipalHost with resolveForBrowsing false gives false; every other combination
    /// gives true.
    /// </summary>
    private static bool CanReuseSession(FileManagerSession existingSession, bool resolveForBrowsing)
    {
        return !((existingSession.LocationType == LocationType.PrincipalHost) && !resolveForBrowsing);
    }

    private async Task<FileManagerSession> ResolveSession(FileManagerSessionContext sessionContext, bool resolveForBrowsing, CancellationToken cancellationToken)
    {
        if (sessionContext == null)
        {
            throw new ArgumentNullException(nameof(sessionContext));
        }

        var existingSession = _sessionRepository.GetExistingSession(sessionContext);
        if (existingSession == null)
        {
            return await _sessionRepository.CreateNewSession(sessionContext, cancellationToken);
        }

        // A cached session that may not be reused for this request stays in the repository, and a
        // separate session is built for this call.
        if (CanReuseSession(existingSession, resolveForBrowsing))
        {
            return existingSession;
        }

        return await _sessionRepository.CreateNewSession(sessionContext, cancellationToken);
    }

    /// <summary>
    /// Create session for the current request and execute a given action/function
    /// </summary>
    public Task ExecuteWithResolvedSession(FileManagerSessionContext sessionContext, bool resolveForBrowsing, Func<FileManagerSession, ILocation, Task> action, CancellationToken cancellationToken)
    {
        return ExecuteWithResolvedSessionInternal(sessionContext, resolveForBrowsing, action, cancellationToken);
    }

    /// <summary>
    /// Create session for the current request and execute a given action/function
    /// </summary>
    public async Task<TResult> ExecuteWithResolvedSession<TResult>(FileManagerSessionContext sessionContext, bool resolveForBrowsing, Func<FileManagerSession, ILocation, Task<TResult>> action, CancellationToken cancellationToken)
    {
        var taskObject = await ExecuteWithResolvedSessionInternal(sessionContext, resolveForBrowsing, action, cancellationToken);
        // This works because the action, a Func returning Task<TResult>, is passed as a Func
        // returning Task through delegate covariance. The task handed back is therefore the
        // action's own Task<TResult>, already completed, so this await only reads its result.
        return await ((Task<TResult>)taskObject);
    }

    private async Task<Task> ExecuteWithResolvedSessionInternal(FileManagerSessionContext sessionContext, bool resolveForBrowsing, Func<FileManagerSession, ILocation, Task> action, CancellationToken cancellationToken)
    {
        if (sessionContext == null)
        {
            throw new ArgumentNullException(nameof(sessionContext));
        }

        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        var session = await ResolveSession(sessionContext, resolveForBrowsing, cancellationToken);

        // Evaluated again on the resolved session because a newly created session must pass the
        // same rule before it is cached.
        var canReuseSession = CanReuseSession(session, resolveForBrowsing);
        if (canReuseSession)
        {
            var registeredSession = _sessionRepository.RegisterNewSession(sessionContext, session);
            // If another instance is already registered under the key, the session just resolved
            // is disposed and the registered one is used. Only one session per key stays alive.
            if (!ReferenceEquals(registeredSession, session))
            {
                session.Dispose();
                session = registeredSession;
            }
        }

        // Reusable and browsing uses the shared default location. Reusable and not browsing opens
        // a separate copy, closed afterwards. Not reusable uses the default location of a session
        // that is disposed afterwards.
        var shouldUseDefaultLocation = !canReuseSession || resolveForBrowsing;
        ILocation location;
        if (shouldUseDefaultLocation)
        {
            location = session.DefaultLocation;
        }
        else
        {
            location = await session.OpenNewLocation(cancellationToken);
        }

        try
        {
            var actionTask = action(session, location);
            await actionTask;
            // The completed task itself is returned so that the generic overload can extract its
            // result.
            return actionTask;
        }
        finally
        {
            // Cleanup runs even when the action throws. CancellationToken.None keeps the close
            // from depending on the request's token.
            if (!shouldUseDefaultLocation)
                await session.CloseLocation(location, CancellationToken.None);
            
            if (!canReuseSession)
                session.Dispose();
        }
    }
}
