using System.Text.RegularExpressions;

internal static class SharedState
{
    internal static readonly Regex CachedRegex;

    internal static readonly char[] Separators;

    internal static readonly Morph.FSContracts.Cell DefaultCell;

    internal static readonly object LockObject;

    /// <summary>
    /// A plain static int, so concurrent updates need LockObject or interlocked operations.
    /// </summary>
    internal static int Counter;
}
