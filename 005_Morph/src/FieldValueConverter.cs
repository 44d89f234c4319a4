/*
 * Converts list field values between a JSON item and plain cell text in both directions.
 * GetJsonFieldValue reads a value by trying several key spellings and suffixes through GetValue,
 * then reduces it to a lookup id, a decimal OADate, a number, a boolean or a string.
 * SetJsonFieldValue goes the other way and shapes cell text by the field's type before storing it.
 * FormatFieldValue renders stored text for display in a culture. Choice cells pass through
 * JSON-array parsing, separator splitting, concatenation matching and validateChoices, which
 * throws with the row number when a value is not allowed. The only shared state is the two static
 * tables, which are filled once and then only read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Morph.CSContracts;
using Newtonsoft.Json.Linq;

/// <summary>
/// Static helpers that read, format and write list field values held as JSON.
/// </summary>
internal static class FieldValueConverter
{
    /// <summary>
    /// Suffixes that GetValue appends to a key, tried in array order after the bare key. The first
    /// non-null hit wins, so this order decides which variant is returned when several exist.
    /// </summary>
    private static readonly string[] keySuffixes =
    [
        StringResolver.Lookup(-1523454093),
        StringResolver.Lookup(-1523454108),
        StringResolver.Lookup(-1523454125),
        StringResolver.Lookup(-1523454140),
        StringResolver.Lookup(-1523454151),
        StringResolver.Lookup(-1523454166),
        StringResolver.Lookup(-1523454178),
        StringResolver.Lookup(-1523454187),
        StringResolver.Lookup(-1523454200),
        StringResolver.Lookup(-1523454217)
    ];

    /// <summary>
    /// Field names that are never written back.
    /// </summary>
    private static readonly HashSet<string> nonEditableFieldNames =
        new(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-1523441194),
            StringResolver.Lookup(-1523454234),
            StringResolver.Lookup(-1523451451),
            StringResolver.Lookup(-1523470984),
            StringResolver.Lookup(-1523454243),
            StringResolver.Lookup(-1523454258),
            StringResolver.Lookup(-1523451419),
            StringResolver.Lookup(-1523454269),
            StringResolver.Lookup(-1523451401),
            StringResolver.Lookup(-1523454288),
            StringResolver.Lookup(-1523454304),
            StringResolver.Lookup(-1523451388),
            StringResolver.Lookup(-1523454320),
            StringResolver.Lookup(-1523454341),
            StringResolver.Lookup(-1523454354),
            StringResolver.Lookup(-1523454370),
            StringResolver.Lookup(-1523454392)
        };

    /// <summary>
    /// Reads a field value from a JSON item. Performs case-insensitive lookup
    /// with a small set of fallback key suffixes.
    /// </summary>
    /// <param name="item">The JSON item.</param>
    /// <param name="key">Lower-cased field key.</param>
    /// <param name="originalKey">Original-case field key.</param>
    /// <param name="timezoneOffsetMinutes">
    /// For datetime fields, an additional offset (in minutes) added to the parsed value.
    /// </param>
    internal static object GetJsonFieldValue(
        JObject item,
        string key,
        string originalKey,
        int? timezoneOffsetMinutes
    )
    {
        // Each GetValue call tries the key and then the key plus each of the ten suffixes, so one
        // call can match up to eleven properties.
        var jToken = GetValue(item, originalKey);

        // The original-case key is tried first; the lower-cased key is a second try whenever the
        // two spellings differ.
        if (jToken == null || jToken.Type == JTokenType.Null)
        {
            if (!string.Equals(originalKey, key, StringComparison.Ordinal))
            {
                jToken = GetValue(item, key);
            }
        }

        // If neither spelling matched, a few specific keys fall back to related properties. Keys
        // not named here stay null and return null below.
        if (jToken == null || jToken.Type == JTokenType.Null)
        {
            // This uses StartsWith rather than Equals, so any key that begins with this prefix
            // gets the two-step fallback. The first property found wins through ??.
            if (key.StartsWith(StringResolver.Lookup(-1523454354), StringComparison.OrdinalIgnoreCase))
            {
                jToken = GetValue(item, StringResolver.Lookup(-1523390135)) ?? GetValue(item, StringResolver.Lookup(-1523451401));
            }
            else if (key.Equals(StringResolver.Lookup(-1523380230), StringComparison.OrdinalIgnoreCase))
            {
                jToken = GetValue(item, StringResolver.Lookup(-1523451401));
            }
            else if (key.Equals(StringResolver.Lookup(-1523390135), StringComparison.OrdinalIgnoreCase))
            {
                // The trailing ?? jToken keeps the earlier result (null or a JSON null token) when
                // neither alternate exists, so the null check below still returns null.
                jToken = GetValue(item, StringResolver.Lookup(-1523454354)) ?? GetValue(item, StringResolver.Lookup(-1523454370)) ?? jToken;
            }
        }

        // A missing key and an explicit JSON null both reach the caller as null.
        if (jToken == null || jToken.Type == JTokenType.Null)
        {
            return null;
        }

        // Companion properties named key plus suffix carry a lookup id. The original-case key is
        // preferred, and two suffixes are tried for each spelling. When an id is found, it takes
        // priority over the token's own type and content.
        var lookupId = (string)item[originalKey + StringResolver.Lookup(-1523454178)]
            ?? (string)item[originalKey + StringResolver.Lookup(-1523454187)]
            ?? (string)item[key + StringResolver.Lookup(-1523454178)]
            ?? (string)item[key + StringResolver.Lookup(-1523454187)];
        var lookupDisplay = (string)item[originalKey + StringResolver.Lookup(-1523454166)]
            ?? (string)item[key + StringResolver.Lookup(-1523454166)];

        if (!string.IsNullOrEmpty(lookupId))
        {
            // The display part is dropped when it is absent or equals the id ignoring case, so id
            // 5 with display 5 returns just 5. Otherwise id, separator and display are joined.
            if (string.IsNullOrEmpty(lookupDisplay) || string.Equals(lookupId, lookupDisplay, StringComparison.OrdinalIgnoreCase))
            {
                return lookupId;
            }

            return lookupId + StringResolver.Lookup(-1523402753) + lookupDisplay;
        }

        // Date tokens become OLE Automation date numbers returned as decimal. For example,
        // midnight on 1 January 2000 gives 36526. The optional offset is added first, so an offset
        // of 60 adds 1/24 of a day.
        if (jToken.Type == JTokenType.Date)
        {
            var value = jToken.Value<DateTime>();

            if (timezoneOffsetMinutes.HasValue)
            {
                value = value.AddMinutes(timezoneOffsetMinutes.Value);
            }

            return (decimal)value.ToOADate();
        }

        if (jToken.Type == JTokenType.Integer || jToken.Type == JTokenType.Float)
        {
            // Integer and float tokens both return decimal, converted with the invariant culture.
            // A float outside decimal's range makes Convert throw an OverflowException.
            return Convert.ToDecimal(((JValue)jToken).Value, CultureInfo.InvariantCulture);
        }

        if (jToken.Type == JTokenType.Boolean)
        {
            return jToken.Value<bool>();
        }

        if (jToken.Type == JTokenType.String)
        {
            var value = (string)jToken ?? string.Empty;
            // Tags are stripped only when both angle brackets occur somewhere in the text; their
            // order is not checked.
            if ((value.IndexOf('<') >= 0) && (value.IndexOf('>') >= 0))
            {
                value = stripTags(value);
            }

            // Text containing the separator is split on it. Exactly two parts with an integer
            // first part keep only the second part, and that part still goes through date parsing
            // below. Any other split returns at once, with the non-empty parts joined by a
            // different delimiter.
            if (value.Contains(StringResolver.Lookup(-1523454410)))
            {
                var parts = value.Split(new string[] { StringResolver.Lookup(-1523454410) }, StringSplitOptions.None);
                if (parts.Length == 2 && int.TryParse(parts[0], out _))
                {
                    value = parts[1];
                }
                else
                {
                    return string.Join(StringResolver.Lookup(-1523344578), parts.Where(part => !string.IsNullOrEmpty(part)));
                }
            }

            // DateTime.TryParse here uses the current culture, so whether text reads as a date
            // depends on the thread culture. A match is returned as an OADate decimal, as in the
            // Date branch.
            if (DateTime.TryParse(value, out var dt))
            {
                if (timezoneOffsetMinutes.HasValue)
                {
                    dt = dt.AddMinutes(timezoneOffsetMinutes.Value);
                }

                return (decimal)dt.ToOADate();
            }

            return value;
        }

        // An object with an id under either of two property names returns the id, or the id plus
        // display when a display is present and differs. Objects without a usable id fall through
        // to the later object branch.
        if (jToken is JObject jTokenObject)
        {
            var id = (string)jTokenObject[StringResolver.Lookup(-1523454417)] ?? (string)jTokenObject[StringResolver.Lookup(-1523427276)];
            var valueDisplay = (string)jTokenObject[StringResolver.Lookup(-1523447022)] ?? (string)jTokenObject[StringResolver.Lookup(-1523454427)];

            if (!string.IsNullOrWhiteSpace(id))
            {
                if (string.IsNullOrWhiteSpace(valueDisplay) || string.Equals(id, valueDisplay, StringComparison.OrdinalIgnoreCase))
                {
                    return id;
                }

                return id + StringResolver.Lookup(-1523344578) + valueDisplay;
            }
        }

        if (jToken is JArray array)
        {
            // Array elements are flattened. Objects contribute the first of three named
            // properties, or their full JSON if none is present. Strings contribute themselves,
            // and other element types such as numbers are skipped. An empty array gives an empty
            // string.
            var flat = new List<string>();

            foreach (var element in array)
            {
                if (element.Type == JTokenType.Object)
                {
                    var obj = (JObject)element;
                    flat.Add((string)obj[StringResolver.Lookup(-1523462538)]
                        ?? (string)obj[StringResolver.Lookup(-1523454440)]
                        ?? (string)obj[StringResolver.Lookup(-1523427239)]
                        ?? obj.ToString());
                }
                else if (element.Type == JTokenType.String)
                {
                    flat.Add((string)element);
                }
            }

            return string.Join(StringResolver.Lookup(-1523344578), flat);
        }

        if (jToken is JObject o)
        {
            // Only objects without an id reach this point. The first of four named properties is
            // used, and compact JSON is returned when none is present or the value is empty.
            var display = (string)o[StringResolver.Lookup(-1523462538)]
                ?? (string)o[StringResolver.Lookup(-1523454440)]
                ?? (string)o[StringResolver.Lookup(-1523427239)]
                ?? (string)o[StringResolver.Lookup(-1523441752)];

            if (string.IsNullOrEmpty(display))
            {
                return o.ToString(Newtonsoft.Json.Formatting.None);
            }

            return display;
        }

        // Any remaining token type is returned as its ToString text.
        return jToken.ToString();
    }

    /// <summary>
    /// Turns stored cell text into display text according to the field type from GetPublisher.
    /// Choice types are validated, and rowNumber is used only in their error messages. Datetime is
    /// formatted in the culture, with GetIsEnabled selecting date-only output. Anything unmatched,
    /// or text that fails to parse, is returned unchanged.
    /// </summary>
    internal static string FormatFieldValue(
        ClientOptions field,
        string original,
        long rowNumber,
        CultureInfo culture
    )
    {
        if (field.GetPublisher().Equals(StringResolver.Lookup(-1523462550), StringComparison.OrdinalIgnoreCase))
        {
            return normalizeSingleChoice(field, original, rowNumber);
        }

        // Multi-choice values are validated, then joined back with the separator string. A blank
        // cell gives an empty string.
        if (field.GetPublisher().Equals(StringResolver.Lookup(-1523454458), StringComparison.OrdinalIgnoreCase))
        {
            return string.Join(StringResolver.Lookup(-1523454410), normalizeMultiChoice(field, original, rowNumber));
        }

        if (field.GetPublisher().Equals(StringResolver.Lookup(-1523421558), StringComparison.OrdinalIgnoreCase))
        {
            return formatDatetime(original, field.GetIsEnabled(), culture);
        }

        // The boolean branch needs both the type match and a successful TryParseBooleanText.
        // Unparsed text falls through to the unchanged return, and parsed values map to one of two
        // fixed strings.
        if (field.GetPublisher().Equals(StringResolver.Lookup(-1523357447), StringComparison.OrdinalIgnoreCase)
            && TryParseBooleanText(original, out var boolValue))
        {
            if (!boolValue)
            {
                return StringResolver.Lookup(-1523378862);
            }

            return StringResolver.Lookup(-1523344202);
        }

        if (field.GetPublisher().Equals(StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
            || field.GetPublisher().Equals(StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase))
        {
            decimal decimalValue;
            // Text is parsed with the invariant culture and printed with the target culture. For
            // example, 1,234.5 parses as 1234.5 and prints as 1234,5 under a culture that uses
            // comma decimals.
            if (decimal.TryParse(original, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalValue))
            {
                return decimalValue.ToString(culture);
            }
        }

        return original;
    }

    /// <summary>
    /// Resolves a returned Choice or Lookup value according to the resolution mode,
    /// raising an error when the value does not have the expected shape.
    /// </summary>
    internal static string ResolveLookupValue(
        string columnName,
        string? reportedType,
        string? rawValue,
        SharePointLookupResolutionMode resolutionMode)
    {
        // Blank input returns empty before the mode is checked, so even Resolve mode gives empty
        // for whitespace.
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return string.Empty;
        }

        // Resolve mode returns the value as given without checking its shape.
        if (resolutionMode == SharePointLookupResolutionMode.Resolve)
        {
            return rawValue;
        }

        // Types are compared after lower-casing. A null type gives null, matches no branch, and
        // the raw value is returned.
        var typeLower = reportedType?.ToLowerInvariant();
        // For the first two type pairs, a bare integer or any text containing the separator
        // passes. For example, 12 passes, while abc throws a message that includes the column
        // name.
        if (typeLower == StringResolver.Lookup(-1523412744) || typeLower == StringResolver.Lookup(-1523454476))
        {
            if (int.TryParse(rawValue, out _) || rawValue.Contains(StringResolver.Lookup(-1523454410)))
            {
                return rawValue;
            }

            throw new Exception(StringResolver.Lookup(-1523454561) + columnName + StringResolver.Lookup(-1523454575));
        }
        else if (typeLower == StringResolver.Lookup(-1523384424) || typeLower == StringResolver.Lookup(-1523454494))
        {
            if (int.TryParse(rawValue, out _) || rawValue.Contains(StringResolver.Lookup(-1523454410)))
            {
                return rawValue;
            }

            throw new Exception(StringResolver.Lookup(-1523454561) + columnName + StringResolver.Lookup(-1523454638));
        }
        else if (typeLower == StringResolver.Lookup(-1523454510) || typeLower == StringResolver.Lookup(-1523454534))
        {
            // The third pair only requires a different separator to appear somewhere in the text;
            // no integer check is made.
            if (rawValue.Contains(StringResolver.Lookup(-1523402753)))
            {
                return rawValue;
            }

            throw new Exception(StringResolver.Lookup(-1523454561) + columnName + StringResolver.Lookup(-1523454697));
        }

        // Values of unrecognised types pass through unchecked.
        return rawValue;
    }

    /// <summary>
    /// A field counts as editable only when it is non-null, both flags are false, its type and
    /// category differ from two excluded values, and its GetSubtitle name is absent from
    /// nonEditableFieldNames, compared ignoring case.
    /// </summary>
    internal static bool IsEditableField(ClientOptions field)
    {
        if (field == null || field.GetIsVisible() || field.GetIsLocked())
        {
            return false;
        }

        if (string.Equals(field.GetPublisher(), StringResolver.Lookup(-1523339055), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (string.Equals(field.GetCategory(), StringResolver.Lookup(-1523454748), StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return !nonEditableFieldNames.Contains(field.GetSubtitle());
    }

    /// <summary>
    /// Matches case-insensitively against ten named types, or any type that isNumericFieldType
    /// accepts. fieldType must be non-null, because Equals is called on it.
    /// </summary>
    internal static bool IsSupportedFieldType(string fieldType)
    {
        return fieldType.Equals(StringResolver.Lookup(-1523364772), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523441671), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523454762), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523357447), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523421558), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523462550), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523454458), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523339118), StringComparison.OrdinalIgnoreCase)
            || isNumericFieldType(fieldType);
    }

    /// <summary>
    /// Uses the static string.Equals, so a null fieldType simply returns false.
    /// </summary>
    internal static bool IsSpecialTextType(string fieldType)
    {
        return string.Equals(fieldType, StringResolver.Lookup(-1523454776), StringComparison.OrdinalIgnoreCase)
            || string.Equals(fieldType, StringResolver.Lookup(-1523454787), StringComparison.OrdinalIgnoreCase)
            || string.Equals(fieldType, StringResolver.Lookup(-1523454805), StringComparison.OrdinalIgnoreCase)
            || string.Equals(fieldType, StringResolver.Lookup(-1523454818), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes a cell value into the JSON item in the form the field type expects.
    /// </summary>
    internal static void SetJsonFieldValue(
        JObject item,
        ClientOptions field,
        string value,
        long rowNumber
    )
    {
        // Null is written as an empty string, so the branches below can call string methods
        // without checks.
        if (value == null)
        {
            value = string.Empty;
        }

        // GetAuthor supplies the property name to write, and GetPublisher supplies the type that
        // picks the branch. The first matching branch writes the value and returns.
        var fieldKey = field.GetAuthor();
        var fieldType = field.GetPublisher();

        // Numeric types are detected by substring, so this check runs before the exact-name
        // branches. The value is stored as int when it fits, else as double, else as raw text. For
        // example, 42 stays an int, while 4.5 and 3000000000 become doubles.
        if (isNumericFieldType(fieldType))
        {
            int intValue;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
            {
                item[fieldKey] = intValue;
                return;
            }

            double doubleValue;
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
            {
                item[fieldKey] = doubleValue;
                return;
            }

            item[fieldKey] = value;
            return;
        }

        // Text that TryParseBooleanText rejects is still stored as a boolean from two further
        // comparisons. This type therefore always receives true or false, never text.
        if (fieldType.Equals(StringResolver.Lookup(-1523357447), StringComparison.OrdinalIgnoreCase))
        {
            bool boolValue;
            if (TryParseBooleanText(value, out boolValue))
            {
                item[fieldKey] = boolValue;
            }
            else
            {
                item[fieldKey] = string.Equals(value, StringResolver.Lookup(-1523344202))
                    || string.Equals(value, StringResolver.Lookup(-1523344565), StringComparison.OrdinalIgnoreCase);
            }

            return;
        }

        // This type stores an int when the text is an invariant-culture integer and the raw text
        // otherwise; there is no double fallback.
        if (fieldType.Equals(StringResolver.Lookup(-1523454762), StringComparison.OrdinalIgnoreCase))
        {
            int intValue;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
            {
                item[fieldKey] = intValue;
                return;
            }

            item[fieldKey] = value;
            return;
        }

        // These two types store a double when the text parses. Text that does not parse skips the
        // remaining type checks and reaches the plain string write at the end.
        if (fieldType.Equals(StringResolver.Lookup(-1523359423), StringComparison.OrdinalIgnoreCase)
            || fieldType.Equals(StringResolver.Lookup(-1523379806), StringComparison.OrdinalIgnoreCase))
        {
            double doubleValue;
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
            {
                item[fieldKey] = doubleValue;
                return;
            }
        }

        if (fieldType.Equals(StringResolver.Lookup(-1523421558), StringComparison.OrdinalIgnoreCase))
        {
            // Datetime text goes through formatUtcDatetime. Unparseable text is stored unchanged,
            // and blank text becomes empty.
            item[fieldKey] = formatUtcDatetime(value);
            return;
        }

        if (fieldType.Equals(StringResolver.Lookup(-1523339118), StringComparison.OrdinalIgnoreCase))
        {
            // Only the first comma splits the text: the part before it is the URL and the rest is
            // the description. For example, a,b,c gives URL a and description b,c. A missing or
            // blank description repeats the URL.
            var commaIndex = value.IndexOf(',');
            var url = (commaIndex >= 0 ? value.Substring(0, commaIndex) : value).Trim();
            var description = (commaIndex >= 0 ? value.Substring(commaIndex + 1) : url).Trim();
            if (string.IsNullOrEmpty(description))
            {
                description = url;
            }

            // The stored value is an object holding a nested object with one fixed string, plus
            // the URL and the description under their own keys.
            item[fieldKey] = new JObject
            {
                [StringResolver.Lookup(-1523454834)] = new JObject
                {
                    [StringResolver.Lookup(-1523382334)] = StringResolver.Lookup(-1523454849)
                },
                [StringResolver.Lookup(-1523454417)] = url,
                [StringResolver.Lookup(-1523447022)] = description
            };
            return;
        }

        if (fieldType.Equals(StringResolver.Lookup(-1523462550), StringComparison.OrdinalIgnoreCase))
        {
            // Single choice stores the validated text; validation can throw with the row number.
            item[fieldKey] = normalizeSingleChoice(field, value, rowNumber);
            return;
        }

        if (fieldType.Equals(StringResolver.Lookup(-1523454458), StringComparison.OrdinalIgnoreCase))
        {
            // Multi choice stores an object holding a nested object with a fixed string and a JSON
            // array of the validated values. A blank cell gives an empty array.
            var choices = normalizeMultiChoice(field, value, rowNumber);
            item[fieldKey] = new JObject
            {
                [StringResolver.Lookup(-1523454834)] = new JObject
                {
                    [StringResolver.Lookup(-1523382334)] = StringResolver.Lookup(-1523454874)
                },
                [StringResolver.Lookup(-1523454901)] = new JArray(choices.Select(choice => (JToken)new JValue(choice)))
            };
            return;
        }

        // Remaining types, including numeric text that failed to parse, are stored as plain
        // strings.
        item[fieldKey] = value;
    }

    /// <summary>
    /// Reads the flag attribute of the root element and the values of the value elements
    /// from an XML string.
    /// </summary>
    internal static (bool, IReadOnlyList<string>) ParseXmlValues(string xml)
    {
        // Blank input and any parse exception both return false with no values.
        if (string.IsNullOrWhiteSpace(xml))
        {
            return (false, Array.Empty<string>());
        }

        try
        {
            var xdoc = XDocument.Parse(xml);
            // The flag is true when the root attribute equals one of three strings, ignoring case.
            // A missing root or attribute gives null and therefore false.
            var flag = (string)xdoc.Root?.Attribute(StringResolver.Lookup(-1523454915));
            var isSet = string.Equals(flag, StringResolver.Lookup(-1523454936), StringComparison.OrdinalIgnoreCase)
                || string.Equals(flag, StringResolver.Lookup(-1523344565), StringComparison.OrdinalIgnoreCase)
                || string.Equals(flag, StringResolver.Lookup(-1523344202), StringComparison.OrdinalIgnoreCase);
            // Descendants collects matching elements at any depth, in document order, and blank
            // element texts are dropped.
            var values = xdoc.Descendants(StringResolver.Lookup(-1523454945))
                .Select(element => element.Value)
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .ToArray();

            return (isSet, values);
        }
        catch
        {
            return (false, Array.Empty<string>());
        }
    }

    /// <summary>
    /// Parses a raw cell into a boolean, also accepting common textual forms.
    /// </summary>
    internal static bool TryParseBooleanText(string cell, out bool normalizedValue)
    {
        // The out value is reset to false at the start, so every false return leaves it false.
        normalizedValue = false;
        if (string.IsNullOrWhiteSpace(cell))
        {
            return false;
        }

        var trimmed = cell.Trim();
        // bool.TryParse handles the standard words in any case and ignores surrounding whitespace
        // after the trim. The fallbacks below accept four more spellings for each result: the
        // first is compared exactly and the others ignore case.
        if (bool.TryParse(trimmed, out var b))
        {
            normalizedValue = b;
            return true;
        }

        if (string.Equals(trimmed, StringResolver.Lookup(-1523344202))
            || string.Equals(trimmed, StringResolver.Lookup(-1523454960), StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, StringResolver.Lookup(-1523454970), StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, StringResolver.Lookup(-1523344565), StringComparison.OrdinalIgnoreCase))
        {
            normalizedValue = true;
            return true;
        }

        if (string.Equals(trimmed, StringResolver.Lookup(-1523378862))
            || string.Equals(trimmed, StringResolver.Lookup(-1523454978), StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, StringResolver.Lookup(-1523482088), StringComparison.OrdinalIgnoreCase)
            || string.Equals(trimmed, StringResolver.Lookup(-1523461955), StringComparison.OrdinalIgnoreCase))
        {
            normalizedValue = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Splits a cell holding several values (JSON array, comma, separator or semicolon
    /// delimited) into individual values; otherwise returns the input in a single-element array.
    /// </summary>
    internal static string[] SplitMultiValue(string cellValue)
    {
        // Separators are tried in a fixed order: JSON array, comma, separator string, then
        // semicolon. Only the first one found is used, so a, b; c splits on commas into a and b;
        // c. Null or blank input gives an empty array.
        cellValue = cellValue?.Trim();
        if (string.IsNullOrWhiteSpace(cellValue))
        {
            return Array.Empty<string>();
        }

        string[] arrayValues;
        if (tryGetJsonArrayValues(cellValue, out arrayValues))
        {
            return arrayValues;
        }

        if (cellValue.Contains(','))
        {
            return splitCsv(cellValue);
        }

        if (cellValue.Contains(StringResolver.Lookup(-1523454410)))
        {
            return cellValue.Split(new string[] { StringResolver.Lookup(-1523454410) }, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
        }

        if (cellValue.Contains(';'))
        {
            return cellValue.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
        }

        return new string[] { cellValue };
    }

    /// <summary>
    /// Locates a value in the JSON item by key, then by the key with each known suffix.
    /// </summary>
    private static JToken GetValue(
        JObject item,
        string key
    )
    {
        // A JSON null under the bare key is treated as missing, so the suffixed variants still get
        // a chance.
        var value = item[key];
        if (value != null && value.Type != JTokenType.Null)
        {
            return value;
        }

        foreach (var suffix in keySuffixes)
        {
            value = item[key + suffix];
            if (value != null && value.Type != JTokenType.Null)
            {
                return value;
            }
        }

        return null;
    }

    private static string stripTags(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        // The pattern's matches are removed first, then HTML entities are decoded and the result
        // is trimmed. Text produced by decoding is not passed through the removal again.
        return WebUtility.HtmlDecode(Regex.Replace(input, StringResolver.Lookup(-1523454985), string.Empty)).Trim();
    }

    private static bool isNumericFieldType(string fieldType)
    {
        // This is a case-insensitive substring match, so any type name containing the marker
        // counts. Null or blank never counts as numeric.
        return !string.IsNullOrWhiteSpace(fieldType) && fieldType.IndexOf(StringResolver.Lookup(-1523454997), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static bool IsXmlFlagTrue(string cellValue)
    {
        if (string.IsNullOrWhiteSpace(cellValue))
        {
            return false;
        }

        try
        {
            // Only the root attribute is checked, against a single string ignoring case. A missing
            // root or attribute, or malformed XML, gives false.
            var xdoc = XDocument.Parse(cellValue);
            return string.Equals((string)xdoc.Root?.Attribute(StringResolver.Lookup(-1523392508)), StringResolver.Lookup(-1523436421), StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Formats a datetime cell with the short date (and, unless date-only, short time)
    /// pattern of the given culture.
    /// </summary>
    private static string formatDatetime(
        string original,
        bool dateOnly,
        CultureInfo cultureInfo
    )
    {
        // Blank input gives empty, and unparseable text is returned as is, so display formatting
        // does not throw on bad input.
        if (string.IsNullOrWhiteSpace(original))
        {
            return string.Empty;
        }

        DateTime dt;
        if (!TryParseDateTimeValue(original, out dt))
        {
            return original;
        }

        if (cultureInfo == null)
        {
            cultureInfo = CultureInfo.InvariantCulture;
        }

        // Date-only output uses just ShortDatePattern. Otherwise a joining string and
        // ShortTimePattern are appended; with the invariant culture that means MM/dd/yyyy followed
        // by HH:mm. The UTC value is printed as is, with no local conversion.
        var format = cultureInfo.DateTimeFormat.ShortDatePattern;
        if (!dateOnly)
        {
            format += StringResolver.Lookup(-1523336639) + cultureInfo.DateTimeFormat.ShortTimePattern;
        }

        return dt.ToString(format, cultureInfo);
    }

    /// <summary>
    /// Converts a datetime cell (OADate number or date text) to a UTC string.
    /// </summary>
    private static string formatUtcDatetime(
        string original
    )
    {
        if (string.IsNullOrWhiteSpace(original))
        {
            return string.Empty;
        }

        DateTime date;
        if (!TryParseDateTimeValue(original, out date))
        {
            return original;
        }

        // TryParseDateTimeValue already returns a UTC-kind value, so ToUniversalTime leaves it
        // unchanged. A fixed format string is then applied with the invariant culture.
        return date.ToUniversalTime().ToString(StringResolver.Lookup(-1523343083), CultureInfo.InvariantCulture);
    }

    private static bool TryParseDateTimeValue(string value, out DateTime dt)
    {
        dt = default;

        double oleValue;
        // Any number is read as an OADate first, so 36526 becomes 1 January 2000, and a bare year
        // like 2024 is also read as a number. Numbers outside the OADate range make FromOADate
        // throw rather than return false.
        if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out oleValue))
        {
            dt = DateTime.FromOADate(oleValue);
            if (dt.Kind == DateTimeKind.Unspecified)
            {
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            }

            return true;
        }

        // Text without an offset is taken as UTC, and text with an offset is converted to UTC.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
        {
            return true;
        }

        return false;
    }

    private static bool isChoiceType(string fieldType)
    {
        // Covers the two choice types that validateChoices checks against allowed values.
        return string.Equals(fieldType, StringResolver.Lookup(-1523462550), StringComparison.OrdinalIgnoreCase) ||
            string.Equals(fieldType, StringResolver.Lookup(-1523454458), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Normalizes a single-choice cell; fails when the cell holds several values.
    /// </summary>
    private static string normalizeSingleChoice(
        ClientOptions field,
        string rawString,
        long rowNumber
    )
    {
        // Null or blank cells return empty without validation.
        var trimmed = rawString?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(trimmed))
        {
            return string.Empty;
        }

        string[] arrayValues;
        // A JSON array with one value is validated as that value. Two or more values throw with
        // the row number and the field names, and an empty array gives empty.
        if (tryGetJsonArrayValues(trimmed, out arrayValues))
        {
            if (arrayValues.Length == 0)
            {
                return string.Empty;
            }

            if (arrayValues.Length > 1)
            {
                throw new Exception(
                    StringResolver.Lookup(-1523462127) + rowNumber + StringResolver.Lookup(-1523455012)
                    + StringResolver.Lookup(-1523336489) + field.GetTitle()
                    + StringResolver.Lookup(-1523478680) + field.GetSubtitle()
                    + StringResolver.Lookup(-1523455046)
                    + StringResolver.Lookup(-1523455077));
            }

            // The array values are already trimmed and non-blank, so validateChoices returns
            // exactly one element and Single succeeds.
            return validateChoices(field, [arrayValues[0]], rowNumber).Single();
        }

        // When allowed values exist, text that decomposes into more than one allowed entry is
        // rejected, and those entries are listed in the message. A single match continues to
        // normal validation.
        if (field.GetTags().Count > 0 &&
            tryGetConcatenatedValues(trimmed, field.GetTags(), out var concatenatedCandidates) &&
            concatenatedCandidates.Length > 1)
        {
            throw new Exception(
                StringResolver.Lookup(-1523462127) + rowNumber + StringResolver.Lookup(-1523455129)
                + StringResolver.Lookup(-1523336489) + field.GetTitle()
                + StringResolver.Lookup(-1523478680) + field.GetSubtitle()
                + StringResolver.Lookup(-1523455190)
                + StringResolver.Lookup(-1523455221) + string.Join(StringResolver.Lookup(-1523423750), concatenatedCandidates)
                + StringResolver.Lookup(-1523345965));
        }

        return validateChoices(field, [trimmed], rowNumber).Single();
    }

    /// <summary>
    /// Splits a multi-choice cell into its values and validates them.
    /// </summary>
    private static string[] normalizeMultiChoice(
        ClientOptions field,
        string rawString,
        long rowNumber
    )
    {
        rawString = rawString?.Trim();
        if (string.IsNullOrWhiteSpace(rawString))
        {
            return Array.Empty<string>();
        }

        string[] arrayValues;
        if (tryGetJsonArrayValues(rawString, out arrayValues))
        {
            return validateChoices(field, arrayValues, rowNumber);
        }

        // The separator string takes precedence over concatenation matching, commas and
        // semicolons.
        if (rawString.Contains(StringResolver.Lookup(-1523454410)))
        {
            var parts = rawString.Split(new string[] { StringResolver.Lookup(-1523454410) }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .ToArray();
            return validateChoices(field, parts, rowNumber);
        }

        // When GetIsDefault is false and allowed values exist, the text is matched as a run of
        // allowed values, so Red Blue with allowed Red and Blue gives both. A failed match falls
        // through to comma and semicolon splitting.
        if (!field.GetIsDefault() && field.GetTags().Count > 0 && tryGetConcatenatedValues(rawString, field.GetTags(), out var concatenated))
        {
            return validateChoices(field, concatenated, rowNumber);
        }

        if (rawString.Contains(','))
        {
            return validateChoices(field, splitCsv(rawString), rowNumber);
        }

        if (rawString.Contains(';'))
        {
            var parts = rawString.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .ToArray();
            return validateChoices(field, parts, rowNumber);
        }

        // With no delimiter found, the whole text is treated as one value.
        return validateChoices(field, [rawString], rowNumber);
    }

    /// <summary>
    /// Trims and de-duplicates the values and, for choice fields with allowed values,
    /// fails when a value is not one of them.
    /// </summary>
    private static string[] validateChoices(
        ClientOptions field,
        IEnumerable<string> values,
        long rowNumber
    )
    {
        // Trimming happens before de-duplication, and Distinct keeps the first occurrence, so " a"
        // and "A" collapse to a.
        var cleaned = values
            .Select(value => value?.Trim())
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Validation is skipped for non-choice types, when GetIsDefault is true, or when there are
        // no allowed values; the cleaned list is then returned as is.
        if (!isChoiceType(field.GetPublisher()) || field.GetIsDefault() || field.GetTags().Count == 0)
        {
            return cleaned;
        }

        var allowed = new HashSet<string>(field.GetTags(), StringComparer.OrdinalIgnoreCase);
        var invalid = cleaned.Where(value => !allowed.Contains(value)).ToArray();
        if (invalid.Length == 0)
        {
            return cleaned;
        }

        // At most 25 allowed values appear in the message, with a suffix added when there are
        // more. For example, 30 allowed values list only the first 25.
        var allowedList = string.Join(StringResolver.Lookup(-1523423750), field.GetTags().Take(25));
        if (field.GetTags().Count > 25)
        {
            allowedList += StringResolver.Lookup(-1523455272);
        }

        // All invalid values are reported together, not just the first.
        throw new Exception(
            StringResolver.Lookup(-1523462127) + rowNumber + StringResolver.Lookup(-1523455129)
            + StringResolver.Lookup(-1523336489) + field.GetTitle()
            + StringResolver.Lookup(-1523478680) + field.GetSubtitle()
            + StringResolver.Lookup(-1523455284) + string.Join(StringResolver.Lookup(-1523423750), invalid)
            + StringResolver.Lookup(-1523328827)
            + StringResolver.Lookup(-1523455294) + allowedList);
    }

    /// <summary>
    /// Applies only to one special type; any other type, or a null field, returns the value
    /// unchanged.
    /// </summary>
    internal static string NormalizeChoiceValue(ClientOptions field, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        if (!string.Equals(field?.GetPublisher(), StringResolver.Lookup(-1523454787), StringComparison.OrdinalIgnoreCase))
        {
            return value;
        }

        var parts = value.Split(new string[] { StringResolver.Lookup(-1523454410) }, StringSplitOptions.None)
            .Select(part => part.Trim())
            .ToArray();

        // Parts such as 1, empty, 2 are kept as given: there must be at least three parts, with
        // positive integers at even positions and empty parts at odd positions.
        if (parts.Length >= 3
            && parts.Where((part, index) => (index & 1) == 0).All(IsPositiveInteger)
            && parts.Where((part, index) => index % 2 == 1).All(string.IsNullOrEmpty))
        {
            return value;
        }

        // Otherwise, two or more non-empty parts that are all positive integers are rejoined with
        // another string. Anything else is returned exactly as given, untrimmed.
        var nonEmpty = parts.Where(part => part.Length > 0).ToArray();
        if (nonEmpty.Length > 1 && nonEmpty.All(IsPositiveInteger))
        {
            return string.Join(StringResolver.Lookup(-1523455315), nonEmpty);
        }

        return value;
    }

    /// <summary>
    /// Splits a CSV-style string in which values are separated by commas. Quoted values
    /// may contain commas. Doubled quotes inside a quoted string are escaped
    /// quotes. Empty values are dropped.
    /// </summary>
    private static string[] splitCsv(
        string csv
    )
    {
        var result = new List<string>();
        var sb = new StringBuilder();
        var inQuotes = false;
        // A quote toggles quoted mode, and two quotes inside quoted mode emit one literal quote.
        // Commas inside quotes are kept, so a,"b,c" gives a and b,c, and the quote characters
        // themselves are not output.
        for (var i = 0; i < csv.Length; i++)
        {
            var c = csv[i];
            if (c == '"')
            {
                if (inQuotes && i + 1 < csv.Length && csv[i + 1] == '"')
                {
                    // Escaped quote
                    sb.Append('"');
                    i++;
                }
                else
                {
                    inQuotes = !inQuotes;
                }
            }
            else if (c == ',' && !inQuotes)
            {
                appendCsvValue(result, sb);
            }
            else
            {
                sb.Append(c);
            }
        }

        // The last buffer is flushed after the loop. An unclosed quote keeps the rest of the text
        // as one value.
        appendCsvValue(result, sb);
        // Empty values from doubled or trailing commas are dropped after trimming.
        return result.Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
    }

    /// <summary>
    /// Tries to decompose <paramref name="raw"/> into a sequence of entries from
    /// <paramref name="allowedValues"/>, matching longest values first so that
    /// short prefixes do not shadow longer ones.
    /// </summary>
    private static bool tryGetConcatenatedValues(
        string raw,
        IReadOnlyList<string> allowedValues,
        out string[] extracted
    )
    {
        extracted = Array.Empty<string>();
        if (string.IsNullOrWhiteSpace(raw) || allowedValues.Count == 0)
        {
            return false;
        }

        // The longest allowed values are tried first, so with Blue and Blue Green allowed, the
        // text Blue Green matches the longer entry. OrderByDescending is stable, so equal lengths
        // keep their original order.
        var sorted = allowedValues.Where(allowed => !string.IsNullOrWhiteSpace(allowed)).OrderByDescending(allowed => allowed.Length).ToArray();
        var extractedTemp = new List<string>();

        var i = 0;
        while (i < raw.Length)
        {
            // Skip whitespace, commas and semicolons.
            while (i < raw.Length && (char.IsWhiteSpace(raw[i]) || raw[i] == ',' || raw[i] == ';'))
            {
                i++;
            }

            if (i >= raw.Length)
            {
                break;
            }

            string? match = null;
            foreach (var candidate in sorted)
            {
                if (matchesAt(raw, i, candidate))
                {
                    // What comes after the match must be end-of-string, a delimiter, or whitespace.
                    var afterIdx = i + candidate.Length;
                    if (afterIdx >= raw.Length || raw[afterIdx] == ',' || raw[afterIdx] == ';' || char.IsWhiteSpace(raw[afterIdx]))
                    {
                        match = candidate;
                        break;
                    }
                }
            }

            // Any position with no allowed match fails the whole decomposition, and extracted
            // stays empty.
            if (match == null)
            {
                return false;
            }

            // The allowed value's own spelling is stored, not the casing found in the text.
            extractedTemp.Add(match);
            i += match.Length;
        }

        extracted = extractedTemp.ToArray();
        // Text made only of delimiters yields no entries and returns false.
        return extracted.Length > 0;
    }

    /// <summary>
    /// Case-insensitive check whether <paramref name="candidate"/> appears at
    /// <paramref name="idx"/> in <paramref name="s"/>.
    /// </summary>
    private static bool matchesAt(string s, int idx, string candidate)
    {
        if (idx + candidate.Length > s.Length)
        {
            return false;
        }

        // The length is checked first so Compare never reads past the end. The comparison ignores
        // case and uses the invariant culture.
        return string.Compare(s, idx, candidate, 0, candidate.Length, true, CultureInfo.InvariantCulture) == 0;
    }

    /// <summary>
    /// Tries to parse the values of a JSON array string.
    /// </summary>
    private static bool tryGetJsonArrayValues(string s, out string[] result)
    {
        result = Array.Empty<string>();
        // Only text that starts with the marker string after leading whitespace is parsed;
        // anything else returns false before any JSON work.
        if (string.IsNullOrWhiteSpace(s) || !s.TrimStart().StartsWith(StringResolver.Lookup(-1523420220)))
        {
            return false;
        }

        try
        {
            // Null elements and blank texts are dropped, and each value is trimmed; nested objects
            // or arrays become their JSON text. A parseable empty array returns true with no
            // values, which callers treat as empty.
            result = JArray.Parse(s)
                .Select(element => element.Type == JTokenType.Null ? null : element.ToString())
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .Select(text => text.Trim())
                .ToArray();

            return true;
        }
        catch
        {
            return false;
        }
    }

    internal static bool IsPositiveInteger(string candidate)
    {
        // NumberStyles.Integer allows surrounding whitespace and a sign, so +7 passes. Zero,
        // negatives, decimals and values beyond int range all fail; for example, 0 and 1.5 are
        // rejected.
        return int.TryParse(
            candidate,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var parsed) && parsed > 0;
    }

    private static void appendCsvValue(List<string> values, StringBuilder buffer)
    {
        // Empty entries are added here as well; splitCsv filters them out afterwards.
        values.Add(buffer.ToString());
        buffer.Clear();
    }
}
