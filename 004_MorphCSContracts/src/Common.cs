/*
 * Shared option enums: how date and JSON values are typed, how a transfer cache treats its source
 * object, which SQL statement kind output is produced for, and how metadata is refreshed.
 */
using System.ComponentModel;
namespace Morph.CSContracts
{
    /// <summary>
    /// Auto is 0 and so is the default; the other members fix the value as a date only, a time
    /// only, or both.
    /// </summary>
    public enum DateValueType
    {
        [Description("Auto")]
        Auto = 0,
        [Description("Date only")]
        DateOnly = 1,
        [Description("Time only")]
        TimeOnly = 2,
        [Description("Date and time")]
        DateAndTime = 3
    }

    public enum JsonValueTypes
    {
        [Description("Auto")]
        Auto = 0,
        [Description("All text")]
        AllText = 1
    }

    /// <summary>
    /// Determines the mode of cache object processing before a new deserialized cache could be consumed.
    /// </summary>
    public enum TransferCacheTypes
    {
        [Description("Use the source object as cache (doesn't clone)")]
        UseSourceObject = 0,

        [Description("Clone the source object into a new cache independent from the source object")]
        CloneSourceObject = 1
    }

    /// <summary>
    /// Statement kinds numbered 0 to 4 in order, from SELECT through MERGE.
    /// </summary>
    public enum SqlProduceOutputFor
    {
        [Description("SELECT statement")]
        SelectStatement = 0,

        [Description("INSERT statement")]
        InsertStatement = 1,

        [Description("UPDATE statement")]
        UpdateStatement = 2,

        [Description("DELETE statement")]
        DeleteStatement = 3,

        [Description("MERGE statement")]
        MergeStatement = 4
    }

    /// <summary>
    /// Numbering starts at 1, so no member has the value 0 that an unset field of this type holds
    /// by default.
    /// </summary>
    public enum RefreshMetadataOption
    {
        [Description("UNCACHED REMOTE (VALIDATE = ALWAYS)")]
        UncachedRemote_ValidateAlways = 1,

        [Description("AUTO")]
        Auto = 2,

        [Description("CACHED")]
        Cached = 3
    }
}
