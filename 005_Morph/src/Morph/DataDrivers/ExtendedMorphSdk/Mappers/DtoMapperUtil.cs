/*
 * Converts date-time strings from DTOs into nullable DateTime values, returning null for null or
 * empty input, and formats dates for display. Parsing uses invariant format info, so it does not
 * depend on the machine's culture.
 */
using System.Globalization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Mappers;

public static class DtoMapperUtil
{
    public static DateTime? AsOptionalUtcToLocal(this string? utcString)
    {
        // Parses the string through AsOptionalUtc and then converts the result to local time.
        return string.IsNullOrEmpty(utcString) ? null : AsOptionalUtc(utcString).Value.ToLocalTime();
    }
    
    public static DateTime? AsOptionalLocal(this string? localTime)
    {
        return string.IsNullOrEmpty(localTime) ? null : DateTime.Parse(localTime, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal).ToLocalTime();
    }
    
    public static DateTime? AsOptionalUtc(this string? utcString)
    {
        // A string with no offset is read as UTC. A string that cannot be parsed throws
        // FormatException rather than returning null.
        return string.IsNullOrEmpty(utcString) ? null : DateTime.Parse(utcString, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal);
    }

    /// <summary>
    /// The pattern yields the year, then month, then day, for example "2024/12/31".
    /// </summary>
    public static string ToLocalDateString(this DateTime dt) => dt.ToLocalTime().ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
}
