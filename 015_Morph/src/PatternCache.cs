/*
 * Holds one shared regular expression, built once before the class is first used, and a static
 * counter.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

internal static class PatternCache
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Regex Pattern;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int Counter;

    static PatternCache()
    {
        // IgnoreCase ignores letter case, ExplicitCapture captures only named groups, and Compiled
        // trades a startup cost for faster matching.
        Pattern = new Regex(StringLookup.LookupString(-1667707676), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
    }
}
