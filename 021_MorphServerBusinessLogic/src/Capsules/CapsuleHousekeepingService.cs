using System;
using System.Collections.Generic;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Concrete <see cref="ICapsuleHousekeepingService"/>. Reads the
/// distinct <c>ConnectorId</c> values present in each per-space
/// capsule database (and the distinct <c>UserAccountId</c> values),
/// then deletes any rows whose owner identifier does not match a
/// live entity.
/// </summary>
public sealed class CapsuleHousekeepingService : ICapsuleHousekeepingService
{
    private readonly ICapsuleRepositoryProvider _repositoryProvider;
    private readonly ISpacesManager _spacesManager;
    public CapsuleHousekeepingService(ICapsuleRepositoryProvider repositoryProvider, ISpacesManager spacesManager)
    {
        _repositoryProvider = repositoryProvider ?? throw new ArgumentNullException(nameof(repositoryProvider));
        _spacesManager = spacesManager ?? throw new ArgumentNullException(nameof(spacesManager));
    }
    /// <summary>
    /// Returns the number of connector ids whose rows were deleted, not a row count. Failures are
    /// logged and yield the count reached so far, never an exception.
    /// </summary>
    public int ReconcileConnectorOrphans(IServerSpace space, ISet<Guid> currentConnectorIds)
    {
        ArgumentNullException.ThrowIfNull(space);
        ArgumentNullException.ThrowIfNull(currentConnectorIds);
        CapsuleRepository repo = _repositoryProvider.GetRepository(space);
        int removed = 0;
        try
        {
            List<Guid> distinctConnectorIds = repo.EnumerateConnectorIdsWithCapsules();
            // Emergency brake: when the caller resolved zero current connectors
            // we cannot tell whether the production set is genuinely empty or
            // whether the lookup just failed. Treat an all-orphans verdict
            // against a non-empty capsule set as suspicious and skip the sweep
            // this round so we never mass-delete credential material because a
            // list came back stale or empty.
            if (currentConnectorIds.Count == 0 && distinctConnectorIds.Count > 0)
            {
                Loggers.WebConsole.Debug(
                    "Capsule housekeeping: skipping orphan sweep in space '{space}' - current connector list is empty\r\n"
                  + "but {count} connector(s) have capsules. \r\nRefusing to mass-delete.",
                    space.Name, distinctConnectorIds.Count);
                return 0;
            }
            foreach (Guid id in distinctConnectorIds)
            {
                if (!currentConnectorIds.Contains(id))
                {
                    // Per-id deletes are not wrapped in one transaction; a failure partway leaves
                    // earlier deletions in place and stops the loop.
                    repo.DeleteAllForConnector(id);
                    removed++;
                }
            }
            if (removed > 0)
            {
                Loggers.WebConsole.Information("Capsule housekeeping removed {count} orphan-connector capsule set(s) in space '{space}'",
                    removed, space.Name);
            }
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Error(ex, "Capsule connector-orphan reconciliation failed for space '{space}'", space.Name);
        }
        return removed;
    }
    /// <summary>
    /// Same contract as the connector sweep, keyed on user account ids. Comparison follows whatever
    /// comparer the caller's set uses.
    /// </summary>
    public int ReconcileUserOrphans(IServerSpace space, ISet<string> currentUserAccountIds)
    {
        ArgumentNullException.ThrowIfNull(space);
        ArgumentNullException.ThrowIfNull(currentUserAccountIds);
        CapsuleRepository repo = _repositoryProvider.GetRepository(space);
        int removed = 0;
        try
        {
            List<string> distinctUserIds = repo.EnumerateUserAccountIdsWithCapsules();
            // Mass-deletion guard: if the active user list is empty but
            // capsule rows exist, the user lookup almost certainly
            // failed rather than every user having been removed.
            // We refuse to drop any capsule rows until there is at least
            // one validly enumerated user.
            if (currentUserAccountIds.Count == 0 && distinctUserIds.Count > 0)
            {
                // Message text says connector list although this guard is about users.
                Loggers.WebConsole.Debug(
                    "Capsule housekeeping: skipping orphan sweep in space '{space}' - current connector list is empty\r\n"
                  + "but {count} user(s) have capsules. \r\nRefusing to mass-delete.",
                    space.Name, distinctUserIds.Count);
                return 0;
            }
            foreach (string id in distinctUserIds)
            {
                if (!currentUserAccountIds.Contains(id))
                {
                    repo.DeleteAllForUser(id);
                    removed++;
                }
            }
            if (removed > 0)
            {
                Loggers.WebConsole.Information("Capsule housekeeping removed {count} orphan-user capsule set(s) in space '{space}'",
                    removed, space.Name);
            }
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Error(ex, "Capsule user-orphan reconciliation failed for space '{space}'", space.Name);
        }
        return removed;
    }
    /// <summary>
    /// No empty-list guard here: the given user is removed from every space regardless of other
    /// users.
    /// </summary>
    public void DeleteAllCapsulesForUser(string userAccountId)
    {
        foreach (IServerSpace space in _spacesManager.Spaces)
        {
            try
            {
                CapsuleRepository repo = _repositoryProvider.GetRepository(space);
                repo.DeleteAllForUser(userAccountId);
            }
            catch (Exception ex)
            {
                // Per-space cleanup is best-effort: a single space failing must not stop the
                // removal of the user. ReconcileUserOrphans covers any capsule
                // rows that survive a failed pass.
                Loggers.WebConsole.Warning(ex, "Cascade-delete capsules for user {userAccountId} failed in space '{space}'",
                    userAccountId, space.Name);
            }
        }
    }
}
