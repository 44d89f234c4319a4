/*
 * Normalizes paths and checks them with exact, case-sensitive matching. It reuses the segment
 * normalizer of the default validator and exposes one shared instance behind a private
 * constructor.
 */
using System;

namespace Morph.DataDrivers.FileManager;

public sealed class CaseSensitivePathValidator : IPathValidator
{
    public static readonly CaseSensitivePathValidator Instance = new CaseSensitivePathValidator();

    private CaseSensitivePathValidator()
    {
    }

    public string NormalizePath(string path)
    {
        return DefaultPathValidator.NormalizePathSegments(path);
    }

    public bool IsAtOrBelowRoot(string rootPath, string candidatePath)
    {
        var normalizedRoot = DefaultPathValidator.NormalizePathSegments(rootPath);
        var normalizedCandidate = DefaultPathValidator.NormalizePathSegments(candidatePath);

        // An empty root admits every candidate, including a root that normalizes to empty such as
        // "/" or "..".
        if (normalizedRoot.Length == 0)
            return true;

        if (normalizedCandidate.Equals(normalizedRoot, StringComparison.Ordinal))
            return true;

        // The added slash keeps siblings out: root "a" accepts "a/b" but not "ab" or "A/b".
        return normalizedCandidate.StartsWith(normalizedRoot + "/", StringComparison.Ordinal);
    }
}
