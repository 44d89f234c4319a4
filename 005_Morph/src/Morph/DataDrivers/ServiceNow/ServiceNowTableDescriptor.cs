/*
 * Describes one ServiceNow table: its name and display label, its fields keyed case-insensitively
 * by technical name, an ordered list of field names and a hierarchy list, all filled in by
 * callers. Field lookups go through TryResolveField, which tries the technical name first and
 * then, when allowed, a label that exactly one field carries. GetFieldDisplayNames builds a
 * display name for each field and appends the technical name wherever labels would clash.
 * ParseFieldType maps type strings onto FieldType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ServiceNow;

public class ServiceNowTableDescriptor
{
    /// <summary>
    /// The EnumMember values are the same strings that ParseFieldType recognizes; Unknown has no
    /// value and is the result for any other input.
    /// </summary>
    public enum FieldType
    {
        Unknown,

        [EnumMember(Value = "string")]
        SnString,

        [EnumMember(Value = "boolean")]
        SnBoolean,

        [EnumMember(Value = "integer")]
        SnInteger,

        [EnumMember(Value = "longint")]
        SnLongInt,

        [EnumMember(Value = "decimal")]
        SnDecimal,

        [EnumMember(Value = "float")]
        SnFloat,

        [EnumMember(Value = "numeric")]
        SnNumeric,

        [EnumMember(Value = "currency")]
        SnCurrency,

        [EnumMember(Value = "price")]
        SnPrice,

        [EnumMember(Value = "glide_date")]
        SnGlideDate,

        [EnumMember(Value = "date")]
        SnDate,

        [EnumMember(Value = "glide_date_time")]
        SnGlideDateTime,

        [EnumMember(Value = "datetime")]
        SnDateTime,

        [EnumMember(Value = "reference")]
        SnReference,

        [EnumMember(Value = "guid")]
        SnGuid,

        [EnumMember(Value = "glide_list")]
        SnGlideList,

        [EnumMember(Value = "journal")]
        SnJournal,

        [EnumMember(Value = "journal_input")]
        SnJournalInput,

        [EnumMember(Value = "translated_text")]
        SnTranslatedText,

        [EnumMember(Value = "html")]
        SnHtml
    }

    /// <summary>
    /// The positional parameters hold the type and the choice and read-only flags; Name, Label and
    /// TypeName are init-only and can be set only through object initializers.
    /// </summary>
    public sealed record FieldDescriptor(FieldType FieldType, bool IsChoice, bool IsReadOnly, string ReadOnlyOption)
    {
        public FieldType FieldType
        {
            get;
            init;
        } = FieldType;

        public bool IsChoice
        {
            get;
            init;
        } = IsChoice;

        public bool IsReadOnly
        {
            get;
            init;
        } = IsReadOnly;

        public string ReadOnlyOption
        {
            get;
            init;
        } = ReadOnlyOption;
        
        public string Name
        {
            get;
            init;
        }

        public string Label
        {
            get;
            init;
        }

        public string TypeName
        {
            get;
            init;
        }
    }

    private readonly string _tableName;
    private readonly string _label;

    public ServiceNowTableDescriptor(string tableName) : this(tableName, null)
    {
    }

    /// <summary>
    /// Case-insensitive, so "Number" and "number" address the same entry; label lookup and display
    /// names are both built from these entries.
    /// </summary>
    private readonly Dictionary<string, FieldDescriptor> _knownFields = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> _fieldNames = [];
    private IReadOnlyList<string> _hierarchy = [];

    public ServiceNowTableDescriptor(string tableName, string label)
    {
        _tableName = tableName;
        // A null or blank label falls back to the table name.
        _label = string.IsNullOrWhiteSpace(label) ? tableName : label;
    }

    public Dictionary<string, FieldDescriptor> KnownFields
    {
        get { return _knownFields; }
    }

    public IReadOnlyList<string> Hierarchy
    {
        get { return _hierarchy; }
        set { _hierarchy = value; }
    }

    public string TableName
    {
        get { return _tableName; }
    }

    public string Name
    {
        get { return TableName; }
    }

    public string Label
    {
        get { return _label; }
    }

    public List<string> FieldNames
    {
        get { return _fieldNames; }
    }

    public Dictionary<string, string> GetFieldDisplayNames()
    {
        return GetFieldDisplayNames(true);
    }

    public Dictionary<string, string> GetFieldDisplayNames(bool includeSysId)
    {
        // A field with no label is shown under its technical name.
        var displayNameByTechnicalName = KnownFields.ToDictionary(
            pair => pair.Key,
            pair => string.IsNullOrWhiteSpace(pair.Value.Label) ? pair.Key : pair.Value.Label,
            StringComparer.OrdinalIgnoreCase);
        // sys_id is either forced in with itself as its display name or removed, whether or not
        // KnownFields holds it.
        if (includeSysId)
            displayNameByTechnicalName["sys_id"] = "sys_id";
        else
            displayNameByTechnicalName.Remove("sys_id");

        // Display names that two or more fields share, compared without regard to case.
        var ambiguousDisplayNames = displayNameByTechnicalName.Values
            .GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Count() > 1)
            .Select(group => group.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // A name gets its key appended when it is shared or when it equals another field's
        // technical name. Fields short_description and description, both labelled Description,
        // become "Description (short_description)" and "Description (description)". A field u_ref
        // labelled priority, next to a priority field labelled Priority Level, becomes "priority
        // (u_ref)". An unlabelled field, whose name is its own key, stays unchanged.
        return displayNameByTechnicalName.ToDictionary(
            pair => pair.Key,
            pair => ambiguousDisplayNames.Contains(pair.Value) ||
                    (displayNameByTechnicalName.ContainsKey(pair.Value) &&
                     !string.Equals(pair.Key, pair.Value, StringComparison.OrdinalIgnoreCase))
                ? pair.Value + " (" + pair.Key + ")"
                : pair.Value,
            StringComparer.OrdinalIgnoreCase);
    }

    public bool TryGetFieldByName(string name, out FieldDescriptor field)
    {
        field = null;
        return name != null && KnownFields.TryGetValue(name, out field);
    }

    public bool TryResolveUniqueFieldByLabel(string label, out FieldDescriptor field, out bool ambiguous)
    {
        field = null;
        ambiguous = false;
        if (string.IsNullOrWhiteSpace(label))
            return false;

        foreach (var candidate in KnownFields.Values)
        {
            if (!string.Equals(candidate.Label, label, StringComparison.OrdinalIgnoreCase))
                continue;
            // A second match makes the label ambiguous: the out field is reset and the search
            // stops at once.
            if (field != null)
            {
                field = null;
                ambiguous = true;
                return false;
            }

            field = candidate;
        }

        return field != null;
    }

    public bool TryResolveField(string name, bool allowLabel, out FieldDescriptor field, out bool ambiguous)
    {
        ambiguous = false;
        // An exact technical-name match wins over any label match, and ambiguous stays false on
        // this path.
        if (TryGetFieldByName(name, out field))
            return true;

        return allowLabel && TryResolveUniqueFieldByLabel(name, out field, out ambiguous);
    }

    public static FieldType ParseFieldType(string value)
    {
        // The text is trimmed and lowercased first, so " Glide_Date " gives SnGlideDate; null or
        // unrecognized text yields Unknown.
        return value?.Trim().ToLowerInvariant() switch
        {
            "string" => FieldType.SnString,
            "boolean" => FieldType.SnBoolean,
            "integer" => FieldType.SnInteger,
            "longint" => FieldType.SnLongInt,
            "decimal" => FieldType.SnDecimal,
            "float" => FieldType.SnFloat,
            "numeric" => FieldType.SnNumeric,
            "currency" => FieldType.SnCurrency,
            "price" => FieldType.SnPrice,
            "glide_date" => FieldType.SnGlideDate,
            "date" => FieldType.SnDate,
            "glide_date_time" => FieldType.SnGlideDateTime,
            "datetime" => FieldType.SnDateTime,
            "reference" => FieldType.SnReference,
            "guid" => FieldType.SnGuid,
            "glide_list" => FieldType.SnGlideList,
            "journal" => FieldType.SnJournal,
            "journal_input" => FieldType.SnJournalInput,
            "translated_text" => FieldType.SnTranslatedText,
            "html" => FieldType.SnHtml,
            _ => FieldType.Unknown
        };
    }
}
