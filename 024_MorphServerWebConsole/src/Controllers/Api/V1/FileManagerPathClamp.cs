/*
 * Resolves client-supplied relative paths against a root and filters navigation chains to that
 * root. It uses the IPathValidator for normalisation and the above-root check, so results never
 * point above the root, and chain paths come back relative to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.FileManager;
using Morph.Server.Dto.V1.Spaces;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

internal static class FileManagerPathClamp
{
    public static string ResolveRelativePath(IPathValidator validator, string rootPath, string relativePath)
    {
        var normalizedRoot = validator.NormalizePath(rootPath);
        // Null or empty means the root itself.
        if (string.IsNullOrEmpty(relativePath))
        {
            return normalizedRoot;
        }

        // Leading slashes or backslashes are trimmed so the relative part is appended under the
        // root, e.g. root "/data/" and "\docs" combine to "/data/docs" before normalisation.
        var combined = normalizedRoot.TrimEnd('/') + "/" + relativePath.TrimStart('/', '\\');
        var normalized = validator.NormalizePath(combined);
        if (!validator.IsAtOrBelowRoot(normalizedRoot, normalized))
        {
            throw new ArgumentException("Path must not navigate above the root.");
        }

        return normalized;
    }

    public static List<SpaceNavigationItem> ClampNavigationChain(
        IPathValidator validator,
        string rootPath,
        List<SpaceNavigationItem> chain)
    {
        // A null chain yields an empty list rather than null.
        if (chain == null)
        {
            return new List<SpaceNavigationItem>();
        }

        var normalizedRoot = validator.NormalizePath(rootPath);
        return chain
            .Where(item => validator.IsAtOrBelowRoot(normalizedRoot, validator.NormalizePath(item.Path)))
            .Select(item => new SpaceNavigationItem
            {
                Name = item.Name,
                Path = ToRelativePath(validator, normalizedRoot, validator.NormalizePath(item.Path))
            })
            .ToList();
    }

    // Safe because the caller has already asserted
    // IsAtOrBelowRoot(normalizedRoot, normalizedPath). Do not reuse for paths whose root
    // membership is unverified.
    private static string ToRelativePath(IPathValidator validator, string normalizedRoot, string normalizedPath)
    {
        // The root itself, or any path no longer than it, maps to an empty relative path.
        if (validator.IsAtOrBelowRoot(normalizedRoot, normalizedPath) && normalizedPath.Length <= normalizedRoot.Length)
        {
            return string.Empty;
        }
        if (normalizedRoot.Length == 0)
        {
            return normalizedPath;
        }
        // For example, root "/data" and path "/data/a/b" give "a/b".
        return normalizedPath.Substring(normalizedRoot.Length).TrimStart('/');
    }
}
