using System;
using System.Globalization;

namespace Morph.Server.BusinessLogic.Capsules;

// Encodes / decodes the connector optimistic-concurrency tokens without
// persisting anything.
//
//   * Shared token: "o"-format roundtrip DateTime string of the
//     connector's last-updated timestamp. An empty token reads as
//     DateTime.MinValue.
//
//   * Capsule token: invariant-culture string of the capsule row
//     version. An empty token matches only when there is no capsule row.
public static class ConnectorSaveTokenCodec
{
    public static string BuildShared(DateTime lastUpdated)
    {
        return lastUpdated.ToString("o", CultureInfo.InvariantCulture);
    }

    public static bool TryReadShared(string? token, out DateTime lastUpdated)
    {
        if (string.IsNullOrEmpty(token))
        {
            lastUpdated = DateTime.MinValue;
            return true;
        }
        // RoundtripKind keeps the DateTimeKind written by "o". Comparison with == uses ticks only
        // and ignores the Kind.
        return DateTime.TryParseExact(
            token,
            "o",
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out lastUpdated);
    }

    public static bool MatchesShared(string? token, DateTime currentLastUpdated)
    {
        // An empty token parses as MinValue, so it matches only a connector whose stored
        // last-updated time is MinValue.
        return TryReadShared(token, out var parsed) && parsed == currentLastUpdated;
    }

    public static string BuildCapsule(long rowVersion)
    {
        return rowVersion.ToString(CultureInfo.InvariantCulture);
    }

    public static bool MatchesCapsule(string? token, long? currentRowVersion)
    {
        if (string.IsNullOrEmpty(token))
        {
            // A caller with no capsule row must send empty and only
            // matches when there truly is no row for them.
            return currentRowVersion is null;
        }
        if (!long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            return false;
        // A numeric token against a missing row is compared with 0. Since stored versions start at
        // 1, a token of "0" matches when there is no row.
        return parsed == (currentRowVersion ?? 0);
    }
}
