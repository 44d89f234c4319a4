/*
 * Represents one OData filter condition and turns it into a fragment of a filter expression. The
 * condition is either a simple field comparison, a group of nested filters, or custom condition
 * text. GetQueryPart dispatches on FilterType, and every fragment starts with its linking
 * operator: and, or, or nothing for None. Because of this, group filters can join their children
 * with plain spaces. Simple filters format the comparison value for the column type and OData
 * version through GetTextValue and NormaliseText. Read and Save persist the field name, the three
 * enum settings and the two text values, and ValidateProperties checks the simple and custom
 * kinds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class ODataFilter : IXmlPersistable
    {
        private ODataFilterComparisonOperator condition;
        private ODataFilterOperator filterOperator;
        private List<string> attributes = [];
        private string selectedField = string.Empty;

        public ODataFilter() { }

        /// <summary>
        /// Maps each comparison operator to its OData keyword. GetSimpleFilterQuery uses an empty
        /// operator for any value not listed, and for Contains it writes a function call instead of
        /// this keyword.
        /// </summary>
        private static readonly Dictionary<ODataFilterComparisonOperator, string> comparisonOperators = new()
        {
            { ODataFilterComparisonOperator.Equals, "eq" },
            { ODataFilterComparisonOperator.NotEquals, "ne" },
            { ODataFilterComparisonOperator.GreaterThan, "gt" },
            { ODataFilterComparisonOperator.GreaterThanOrEqual, "ge" },
            { ODataFilterComparisonOperator.LessThan, "lt" },
            { ODataFilterComparisonOperator.LessThanOrEqual, "le" },
            { ODataFilterComparisonOperator.Contains, "contains" },
        };
        public ODataFilterComparisonOperator Condition { get => condition; set => condition = value; }

        public ODataFilterOperator FilterOperator { get => filterOperator; set => filterOperator = value; }

        public List<string> Attributes { get => attributes; set => attributes = value; }

        public string SelectedField { get => selectedField; set => selectedField = value; }

        private TypifiedText customFilterConditionText = new(TypifiedTextType.Text);
        public TypifiedText CustomFilterConditionText { get => customFilterConditionText; set => customFilterConditionText = value; }

        private TypifiedTextDate comparisonValue = new(TypifiedTextDateType.Text);
        public TypifiedTextDate ComparisonValue { get => comparisonValue; set => comparisonValue = value; }

        private List<ODataFilter> groupFilter = [];
        public List<ODataFilter> GroupFilter { get => groupFilter; set => groupFilter = value; }

        private ODataFilterType filterType;
        public ODataFilterType FilterType { get => filterType; set => filterType = value; }

        /// <summary>
        /// Only simple and custom filters add checks. A simple filter needs a field name and a
        /// valid comparison value, and a custom filter needs valid condition text. Group filters
        /// and their children are not checked here.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset mds)
        {
            if (FilterType == ODataFilterType.SimpleFilter)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, SelectedField, "odata-filter-selected-field", false);
                ComparisonValue.ValidateProperties(res, "odata-filter-comparison-value", true, parameters, mds);
            }
            else if (FilterType == ODataFilterType.CustomFilter)
            {
                CustomFilterConditionText.ValidateProperties(res, "odata-filter-custom-filter", true, parameters, mds);
            }
        }

        /// <summary>
        /// Missing attributes give the defaults Equals, And and SimpleFilter. The field name comes
        /// from the custom-filter-field attribute, even for simple filters.
        /// </summary>
        public void Read(XElement data)
        {
            SelectedField = XmlUtil.GetXAttributeValue(data, "custom-filter-field", true, false);
            Condition = XmlUtil.GetXAttributeEnumValue<ODataFilterComparisonOperator>(data, "condition", ODataFilterComparisonOperator.Equals);
            FilterOperator = XmlUtil.GetXAttributeEnumValue<ODataFilterOperator>(data, "filter-operator", ODataFilterOperator.And);
            CustomFilterConditionText.Read(data.Element("custom-filter-condition"));
            ComparisonValue.Read(data.Element("value"));
            FilterType = XmlUtil.GetXAttributeEnumValue<ODataFilterType>(data, "filter-type", ODataFilterType.SimpleFilter);
        }

        /// <summary>
        /// Always writes the field attribute and both text elements. The three enum attributes are
        /// written only when they differ from the defaults Read assumes, so leaving them out reads
        /// back to the same values.
        /// </summary>
        public XElement Save(string name)
        {
            var result = new XElement(name,
                XmlUtil.CreateAttribute("custom-filter-field", SelectedField),
                CustomFilterConditionText.Save("custom-filter-condition"),
                ComparisonValue.Save("value"));

            XmlUtil.AddEnumAttributeIfNotDefault(result, "condition", Condition, ODataFilterComparisonOperator.Equals);
            XmlUtil.AddEnumAttributeIfNotDefault(result, "filter-operator", FilterOperator, ODataFilterOperator.And);
            XmlUtil.AddEnumAttributeIfNotDefault(result, "filter-type", FilterType, ODataFilterType.SimpleFilter);
            return result;
        }

        /// <summary>
        /// Text values are copied through their Clone methods, while Attributes and GroupFilter are
        /// assigned as they are. The copy and the original therefore share those two lists and the
        /// nested filters in them.
        /// </summary>
        public ODataFilter Clone()
        {
            return new()
            {
                Condition = Condition,
                FilterOperator = FilterOperator,
                Attributes = Attributes,
                SelectedField = SelectedField,
                CustomFilterConditionText = CustomFilterConditionText.Clone(),
                ComparisonValue = ComparisonValue.Clone(),
                GroupFilter = GroupFilter,
                FilterType = FilterType,
            };
        }

        /// <summary>
        /// Returns a fragment that starts with this filter's own linking operator, or an empty
        /// string for an unlisted FilterType. columnType and usingODataV4 only affect simple
        /// filters, including those nested inside groups.
        /// </summary>
        public string GetQueryPart(ActionBase action, ODataColumnType columnType = ODataColumnType.Unknown, bool usingODataV4 = true)
        {
            switch (FilterType)
            {
                case ODataFilterType.SimpleFilter:
                    return GetSimpleFilterQuery(action, columnType, usingODataV4);
                case ODataFilterType.GroupOfFilters:
                    return GetGroupFilterQuery(action, columnType, usingODataV4);
                case ODataFilterType.CustomFilter:
                    return GetCustomFilterQuery(action);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Example: field Age, GreaterThan, And, an Int32 column and value 30 give "and Age gt 30".
        /// With None the operator is empty, so the result starts with a space. A Condition missing
        /// from the table leaves a double space where the keyword would be.
        /// </summary>
        private string GetSimpleFilterQuery(ActionBase action, ODataColumnType columnType, bool usingODataV4)
        {
            var conditionOp = comparisonOperators.TryGetValue(Condition, out var val) ? val : string.Empty;
            // Any FilterOperator other than And becomes or, and the next line then turns None into
            // an empty operator.
            var subOp = FilterOperator == ODataFilterOperator.And ? "and" : "or";
            subOp = FilterOperator == ODataFilterOperator.None ? string.Empty : subOp;
            var text = ComparisonValue.GetTextDateValue(action);
            // Can throw for DateTime and DateTimeOffset columns when the condition is Equals or
            // NotEquals; see GetTextValue.
            var textValue = GetTextValue(ComparisonValue, action, usingODataV4, columnType);
            // Example with field Name, value abc and And: V4 gives "and contains(Name, 'abc')",
            // otherwise "and substringof('abc', Name)".
            if (Condition == ODataFilterComparisonOperator.Contains)
            {
                return usingODataV4
                    ? $"{subOp} contains({SelectedField}, {textValue})"
                    : $"{subOp} substringof({textValue}, {SelectedField})";
            }
            return $"{subOp} {SelectedField} {conditionOp} {textValue}";
        }

        /// <summary>
        /// The condition text is inserted exactly as it resolves, without quoting or NormaliseText,
        /// so it must already be valid filter syntax. A null or empty text leaves only the operator
        /// followed by a space.
        /// </summary>
        private string GetCustomFilterQuery(ActionBase action)
        {
            var text = CustomFilterConditionText?.GetTextValue(action) ?? string.Empty;
            var subOp = FilterOperator == ODataFilterOperator.And ? "and" : "or";
            subOp = FilterOperator == ODataFilterOperator.None ? string.Empty : subOp;
            return $"{subOp} {text}";
        }

        /// <summary>
        /// Children get the same column type and version flag as the group, and the result is
        /// the group's own operator followed by " (...)".
        /// </summary>
        private string GetGroupFilterQuery(ActionBase action, ODataColumnType columnType, bool usingODataV4)
        {
            if (GroupFilter == null || GroupFilter.Count == 0)
            {
                // Return empty string if no filters are provided
                return string.Empty;
            }

            // The group's operator links the parenthesized block to its neighbours, while each
            // child's operator, the first child's included, stays inside the parentheses. Example:
            // children "and A eq 1" and "or B eq 2" under an Or group give "or (and A eq 1 or B eq
            // 2)".
            var subOp = FilterOperator == ODataFilterOperator.And ? "and" : "or";
            subOp = FilterOperator == ODataFilterOperator.None ? string.Empty : subOp;

            // Generate filter query parts for each group filter
            var queryParts = GroupFilter.Select(filter => filter.GetQueryPart(action, columnType, usingODataV4));

            // Each part begins with its own operator, so the parts are joined by a space alone
            var combinedQuery = string.Join(" ", queryParts);

            // Return the final group filter query, linked by the group's own operator
            return $"{subOp} ({combinedQuery})";
        }

        /// <summary>
        /// Turns the comparison value into an OData literal for the column type. Numbers, booleans,
        /// dates and guids that parse are written unquoted in their OData form, and anything that
        /// fails to parse is written as a quoted string.
        /// </summary>
        private string GetTextValue(TypifiedTextDate comparisonValue, ActionBase action, bool usingODataV4, ODataColumnType columnType)
        {
            // Date-time columns reject Equals and NotEquals before the value is read, so only the
            // ordering and Contains conditions reach the formatting below.
            if (columnType == ODataColumnType.DateTime || columnType == ODataColumnType.DateTimeOffset)
            {
                if (Condition == ODataFilterComparisonOperator.Equals)
                {
                    throw new Exception("Contains function not supported for DateTime and DateTimeOffset columns");
                }
                if (Condition == ODataFilterComparisonOperator.NotEquals)
                {
                    throw new Exception("Not Equals operation not supported for DateTime and DateTimeOffset columns");
                }
            }

            var val = comparisonValue.GetTextDateValue(action);
            val = NormaliseText(val);
            // A missing or whitespace-only value becomes the literal null, whatever the column
            // type.
            if (string.IsNullOrEmpty(val))
            {
                return "null";
            }
            switch (columnType)
            {
                case ODataColumnType.Boolean:
                    // Booleans are written as 1 or 0, so true gives 1; text that bool.TryParse
                    // rejects, such as yes, stays quoted.
                    if (bool.TryParse(val, out var boolean))
                    {
                        return boolean ? "1" : "0";
                    }
                    return $"'{val}'";
                case ODataColumnType.Byte:
                case ODataColumnType.Int16:
                case ODataColumnType.Int32:
                    // All three small integer types are parsed as long, so an out-of-range value
                    // such as 99999 for a Byte column still comes out unquoted.
                    if (long.TryParse(val, out var ins))
                    {
                        return ins.ToString();
                    }
                    return $"'{val}'";
                case ODataColumnType.Int64:
                    // Int64 literals get an L suffix, so 42 gives 42L.
                    if (long.TryParse(val, out var ikt))
                    {
                        return $"{ikt}L";
                    }
                    return $"'{val}'";
                case ODataColumnType.Decimal:
                    // Parsed and written with the invariant culture, so 1.5 gives 1.5M.
                    if (decimal.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out var dec))
                    {
                        return dec.ToString(CultureInfo.InvariantCulture) + "M";
                    }
                    return $"'{val}'";
                case ODataColumnType.Double:
                    // Double literals get no suffix, and the invariant culture keeps the decimal
                    // separator a dot.
                    if (double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out var dou))
                    {
                        return dou.ToString(CultureInfo.InvariantCulture);
                    }
                    return $"'{val}'";
                case ODataColumnType.Date:
                case ODataColumnType.DateTime:
                case ODataColumnType.DateTimeOffset:
                    // Text without an offset is taken as UTC, and any offset is converted to UTC
                    // before formatting. Date columns keep only year, month and day. Date-time
                    // columns get a timestamp with milliseconds ending in Z, wrapped as
                    // datetimeoffset'...' when V4 is not used.
                    if (DateTimeOffset.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dto))
                    {
                        if (columnType == ODataColumnType.Date)
                        {
                            return $"{dto:yyyy-MM-dd}";
                        }
                        else
                        {
                            return usingODataV4
                                ? $"{dto:yyyy-MM-ddTHH:mm:ss.fffZ}"
                                : $"datetimeoffset'{dto:yyyy-MM-ddTHH:mm:ss.fffZ}'";
                        }
                    }
                    return $"'{val}'";
                case ODataColumnType.Guid:
                    // A Guid that parses is written unquoted in the standard hyphenated form, so
                    // input with braces loses its braces.
                    if (!Guid.TryParse(val, out var gui))
                    {
                        return $"'{val}'";
                    }
                    return $"{gui}";
                case ODataColumnType.String:
                    return $"'{val}'";
                case ODataColumnType.Unknown:
                default:
                    // For unknown columns, text that parses as a double with the current culture
                    // is passed through unchanged, and anything else is quoted.
                    if (double.TryParse(val, out _))
                    {
                        return val;
                    }
                    return $"'{val}'";
            }
        }

        /// <summary>
        /// Prepares raw text for a quoted literal. Whitespace-only input becomes empty, single
        /// quotes are doubled, and " (", ")" and " == " are removed. Example: it's (x) becomes
        /// it''sx.
        /// </summary>
        private string NormaliseText(string val)
        {
            if (string.IsNullOrWhiteSpace(val))
            {
                return string.Empty;
            }
            // Escape quotes
            val = val.Replace("'", "''");
            // Strip parentheses
            val = val.Replace(" (", string.Empty).Replace(")", string.Empty);
            // Handle possible boolean operators
            val = val.Replace(" == ", string.Empty);
            return val;
        }
    }
}
