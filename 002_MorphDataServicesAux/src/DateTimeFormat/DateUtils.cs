/*
 * Holds the sample length cap and a lookup table that maps day names, month names and AM/PM
 * markers to token kinds.
 */
namespace Morph.DataServices.Aux.DateTimeFormat;

internal static class DateUtils
{
    /// <summary>
    /// Applied after trimming by both DetectPossibleFormats and IntersectWithOtherSamples. Longer
    /// samples fail detection.
    /// </summary>
    internal const int MaxValidLen = 50;
    /// <summary>
    /// The letter that separates date from time in ISO 8601 style input such as "...T10:20:30".
    /// </summary>
    internal const char ISOSeparator = 'T';


    /// <summary>
    /// Built without a comparer, so lookups use the default string comparison, which is exact and
    /// case-sensitive. "am" or "JAN" are not keys here. A duplicate key would make this initializer
    /// throw. The full name "May" appears only once, as a three-letter month, which
    /// NarrowDownPasses accounts for when assigning month formats.
    /// </summary>
    internal static Dictionary<string, TokenFlag> StrToToken = new(new[]
    {
        new KeyValuePair<string, TokenFlag>("AM", TokenFlag.String_AM_PM),
        new KeyValuePair<string, TokenFlag>("PM", TokenFlag.String_AM_PM),
        new KeyValuePair<string, TokenFlag>("a.m.", TokenFlag.String_AM_PM),
        new KeyValuePair<string, TokenFlag>("p.m.", TokenFlag.String_AM_PM),
        new KeyValuePair<string, TokenFlag>("Mon", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Tue", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Wed", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Thu", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Fri", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Sat", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Sun", TokenFlag.String_Day_3),
        new KeyValuePair<string, TokenFlag>("Monday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Tuesday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Wednesday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Thursday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Friday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Saturday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Sunday", TokenFlag.String_Day),
        new KeyValuePair<string, TokenFlag>("Jan", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Feb", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Mar", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Apr", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("May", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Jun", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Jul", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Aug", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Sep", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Oct", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Nov", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("Dec", TokenFlag.String_Month3),
        new KeyValuePair<string, TokenFlag>("January", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("February", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("March", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("April", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("June", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("July", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("August", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("September", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("October", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("November", TokenFlag.String_Month),
        new KeyValuePair<string, TokenFlag>("December", TokenFlag.String_Month)
    });
}
