/*
 * Normalizes slash-separated paths and tests whether a path lies at or under a root, comparing
 * without regard to case. The case-sensitive validator shares its segment normalizer. One shared
 * instance is exposed behind a private constructor.
 */
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.FileManager;

public sealed class DefaultPathValidator : IPathValidator
{
    public static readonly DefaultPathValidator Instance = new DefaultPathValidator();

    private DefaultPathValidator()
    {
    }

    public string NormalizePath(string path)
    {
        return NormalizePathSegments(path);
    }

    public bool IsAtOrBelowRoot(string rootPath, string candidatePath)
    {
        var normalizedRoot = NormalizePathSegments(rootPath);
        var normalizedCandidate = NormalizePathSegments(candidatePath);

        if (normalizedRoot.Length == 0)
            return true;

        // Root "Data/In" accepts "data/in" and "DATA/in/x.txt" but not "data/inbox".
        if (normalizedCandidate.Equals(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            return true;

        return normalizedCandidate.StartsWith(normalizedRoot + "/", StringComparison.OrdinalIgnoreCase);
    }

    internal static string NormalizePathSegments(string path)
    {
        // Null and empty both yield an empty string, which IsAtOrBelowRoot treats as the whole
        // tree.
        if (string.IsNullOrEmpty(path))
            return string.Empty;

        // Backslashes become slashes first, so backslash-separated and slash-separated input
        // normalize alike.
        path = path.Replace('\\', '/');
        var segments = path.Split('/');
        var stack = new List<string>();

        foreach (var segment in segments)
        {
            // Skipping empty segments drops repeated, leading and trailing slashes, so "/a//b/"
            // becomes "a/b".
            if (segment == "." || segment.Length == 0)
                continue;
            if (segment == "..")
            {
                // Extra ".." segments are discarded rather than climbing above the start:
                // "a\b/../c" gives "a/c" and "../../x" gives "x".
                if (stack.Count > 0)
                    stack.RemoveAt(stack.Count - 1);
            }
            else
            {
                stack.Add(segment);
            }
        }

        return string.Join("/", stack);
    }
}
