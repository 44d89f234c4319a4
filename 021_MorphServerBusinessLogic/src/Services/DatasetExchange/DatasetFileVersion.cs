using System.Globalization;

namespace Morph.Server.BusinessLogic.Services.DatasetExchange;

/// <summary>
/// A content version of a dataset file: its last-modification time (UTC) plus its size.
/// Comparing a captured version with a later one reveals whether the file was replaced
/// between two operations.
/// </summary>
public readonly record struct DatasetFileVersion(long LastWriteTicks, long Length)
{
    /// <summary>
    /// Composes a version from a file's UTC last-write time and size.
    /// </summary>
    public static DatasetFileVersion Of(DateTime lastWriteTimeUtc, long length)
        => new (lastWriteTimeUtc.Ticks, length);

    /// <summary>
    /// Composes a version, or `null` when either input is missing — partial specs are never a
    /// version.
    /// </summary>
    public static DatasetFileVersion? TryOf(DateTime? lastWriteTimeUtc, long? length)
        => lastWriteTimeUtc.HasValue && length.HasValue
            ? Of(lastWriteTimeUtc.Value, length.Value)
            : null;

    /// <summary>
    /// Serializes as a strong HTTP ETag value: Last-Write-Ticks and size as lower-case hex
    /// between double quotes.
    /// </summary>
    public string ToEntityTag()
        => $"\"{LastWriteTicks.ToString("x", CultureInfo.InvariantCulture)}-{Length.ToString("x", CultureInfo.InvariantCulture)}\"";

    /// <summary>
    /// Parses an entity tag previously produced by <see cref="ToEntityTag" />. A weak marker
    /// (`W/`) prefix is tolerated.
    /// </summary>
    public static bool TryParseEntityTag(string? entityTag, out DatasetFileVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(entityTag))
        {
            return false;
        }

        // Leading and trailing whitespace is dropped before the weak marker is checked, so "
        // W/\"a-b\"" still parses.
        var trimmed = entityTag.Trim();
        if (trimmed.StartsWith("W/", StringComparison.Ordinal))
        {
            trimmed = trimmed[2..];
        }

        // Trim removes every leading and trailing quote, so a tag with unbalanced or missing
        // quotes also parses.
        trimmed = trimmed.Trim('"');
        var dashIndex = trimmed.IndexOf('-');
        // A dash at the start or the end leaves one half empty, so "-5" and "5-" are rejected.
        if (dashIndex is <= 0 || dashIndex == trimmed.Length - 1)
        {
            return false;
        }

        // AllowHexSpecifier takes no sign or "0x" prefix, and a value wider than 16 hex digits
        // fails the parse; both halves must parse or the version stays default.
        if (!long.TryParse(trimmed.AsSpan(0, dashIndex), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var ticks)
            || !long.TryParse(trimmed.AsSpan(dashIndex + 1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var length))
        {
            return false;
        }

        version = new DatasetFileVersion(ticks, length);
        return true;
    }
}
