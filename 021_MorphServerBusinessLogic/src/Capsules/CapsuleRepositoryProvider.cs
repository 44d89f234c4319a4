/*
 * Hands out one CapsuleRepository per space, cached by the full path of that space's
 * capsules.sqlite and compared case-insensitively.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Capsules;

public sealed class CapsuleRepositoryProvider : ICapsuleRepositoryProvider
{
    public const string CapsulesDatabaseFileName = "capsules.sqlite";

    private readonly ConcurrentDictionary<string, CapsuleRepository> _byPath
        = new(StringComparer.OrdinalIgnoreCase);

    public CapsuleRepository GetRepository(IServerSpace space)
    {
        ArgumentNullException.ThrowIfNull(space);
        var dbPath = Path.GetFullPath(Path.Combine(space.SpaceRootFolder, CapsulesDatabaseFileName));
        // Under a race GetOrAdd may build extra repositories, but every caller receives the single
        // stored one.
        return _byPath.GetOrAdd(dbPath, p => new CapsuleRepository(p));
    }
}
