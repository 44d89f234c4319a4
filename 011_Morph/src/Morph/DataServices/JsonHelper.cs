/*
 * Converts between Newtonsoft JSON tokens and the Cell values of Morph.FSContracts, and handles
 * the dotted JSON paths used to select and name fields. Text becomes a JToken through parseJson,
 * which returns an F# Result instead of throwing; getJsonTokens selects tokens; convertJValue
 * turns each leaf JValue into a Cell, and convertCell goes the other way. The path helpers treat
 * "['...']" as a quoted segment in which dots are literal and backslashes escape characters.
 * getFirstNonEscapedDotIndex finds segment boundaries, unescapeSimpleJsonPath strips the quoting,
 * and getParsedFieldName builds a column name that is finally passed through sanitizeJsonPath.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Morph.FSContracts;
using System.Numerics;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices
{
    public static partial class JsonHelper
    {
        /// <summary>
        /// Path syntax shared by the helpers below; both escapers are two characters long, which
        /// the "+ 2" index arithmetic in getFirstNonEscapedDotIndex relies on.
        /// </summary>
        public const char JSON_PATH_SEPARATOR_CHAR = '.';
        public const char JSON_PATH_ESCAPE_CHAR = '\\';
        public const string JSON_PATH_ARRAY_SUFFIX = "[*]";
        public const string ROOT_JSON_PATH = "";
        public const string JSON_PATH_OPEN_ESCAPER = "['";
        public const string JSON_PATH_CLOSE_ESCAPER = "']";

        /// <summary>
        /// Sets no depth limit and reads floats as decimal, so fractional numbers keep decimal
        /// precision instead of passing through double. The caller's date handling decides whether
        /// date-like strings become Date tokens, which convertJValue turns into OADate numbers.
        /// </summary>
        public static JsonSerializerSettings createJsonSerializerSettings(DateParseHandling dateParsingHandling, DateTimeZoneHandling timeZoneHandling)
        {
            return new JsonSerializerSettings
            {
                MaxDepth = null,
                FloatParseHandling = FloatParseHandling.Decimal,
                DateParseHandling = dateParsingHandling,
                DateTimeZoneHandling = timeZoneHandling
            };
        }

        public static JsonSerializerSettings jsonSerializerSettings
        {
            get {
                return JsonSettingsHolder.JsonSettings;
            }
        }

        /// <summary>
        /// Returns true only when the trimmed text starts and ends with matching braces or brackets
        /// and also parses. Valid scalar JSON such as "42" gives false, as do null and
        /// whitespace-only input. For example, "{ }" gives true and "{a" gives false.
        /// </summary>
        public static Boolean isJsonContainer(string json)
        {
            if (json == null)
            {
                return false;
            }
            else
            {
                var trimmedJson = json.Trim();
                // The empty check must come first, because indexing [0] on an empty string would
                // throw.
                if(!string.Equals(trimmedJson, String.Empty) && (
                    (trimmedJson[0] == '{' && trimmedJson[trimmedJson.Length-1] == '}') ||
                    (trimmedJson[0] == '[' && trimmedJson[trimmedJson.Length - 1] == ']')))
                {
                    // Parses only to validate; the parsed token is discarded and any parse failure
                    // becomes false.
                    try
                    {
                        JToken.Parse(trimmedJson);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// With no target type, DeserializeObject returns an object. Only a JToken result counts as
        /// success; any other non-null result is reported with its runtime type name, and a null
        /// result gets a separate message.
        /// </summary>
        public static FSharpResult<JToken, string> parseJson(JsonSerializerSettings jsonSerializerSettings, string json)
        {
            try
            {
                var jsonDeserializedObject = JsonConvert.DeserializeObject(json, jsonSerializerSettings);
                if (jsonDeserializedObject is JToken topLevelToken)
                {
                    return FSharpResult<JToken, string>.NewOk(topLevelToken);
                }
                else if (null != jsonDeserializedObject)
                {
                    var deserializationType = jsonDeserializedObject;
                    return FSharpResult<JToken, string>.NewError(String.Format("{0}" + " type detected when top level value expected. Please ensure that top level value is either of type 'JToken' or if it is of type 'JObject' please specify the type 'JToken'.", deserializationType.GetType().Name));
                }
                else
                {
                    return FSharpResult<JToken, string>.NewError("Unknown type detected when top level value expected. It is possible that the top level is null type value.");
                }
                
            }
            catch (Exception e)
            {
                // Any exception raised while deserializing, for example from malformed text, is
                // turned into an Error whose message starts with the exception's own message.
                return FSharpResult<JToken, string>.NewError(String.Format("{0}" + " from JSON parsing method. Double check if provided input is valid JSON", e.Message));
            }
        }

        public static FSharpResult<JToken, string> parseJsonDefault(string json) {
            return parseJson(jsonSerializerSettings, json);
        }

        /// <summary>
        /// With errorWhenNoMatch true, SelectTokens raises for a missing match; that exception is
        /// returned as Error. ArrayModule.OfSeq enumerates the lazy selection inside the try, so
        /// errors that occur during enumeration are caught as well.
        /// </summary>
        public static FSharpResult<JToken[], Exception> getJsonTokens(JToken jToken, string jsonPath, bool errorWhenNoMatch)
        {
            try
            {
                return FSharpResult<JToken[], Exception>.NewOk(ArrayModule.OfSeq(jToken.SelectTokens(jsonPath, errorWhenNoMatch)));
            }
            catch (Exception ex)
            {
                return FSharpResult<JToken[], Exception>.NewError(ex);
            }
        }

        public static Cell convertJValue(bool addOutOfRangeAsText, JValue value)
        {
            switch (value.Type)
            {
                case JTokenType.Integer:
                    object valueAsObject = value.Value;
                    // Integers too large for Int64 arrive as BigInteger. They become numbers only
                    // while inside decimal range. For example, 2^70 (about 1.18e21) fits, while
                    // 10^30 does not and becomes Text or an Error, depending on
                    // addOutOfRangeAsText.
                    if (valueAsObject is BigInteger bigIntegerValue)
                    {
                        if (bigIntegerValue >= new BigInteger(Decimal.MinValue) && bigIntegerValue <= new BigInteger(Decimal.MaxValue))
                        {
                            return Cell.NewNumber((Decimal)bigIntegerValue);
                        }
                        else
                        {
                            // Invariant culture keeps the digits independent of the current
                            // culture.
                            string bigIntegerAsString = bigIntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            if (addOutOfRangeAsText)
                            {
                                return Cell.NewText(bigIntegerAsString);
                            }
                            else {
                                return Cell.NewError("Value is out of allowed decimal range: " + bigIntegerAsString);
                            }
                            
                        }
                    }
                    // Integers that are not BigInteger are unboxed as Int64 and widened to
                    // decimal, which is exact.
                    Int64 value1 = (Int64)valueAsObject;
                    return Cell.NewNumber(Convert.ToDecimal(value1));
                case JTokenType.Float:
                    // ToObject<Decimal> converts the value whether it was read as a decimal or a
                    // double.
                    return Cell.NewNumber(value.ToObject<Decimal>());
                case JTokenType.String:
                    return Cell.NewText(value.ToString());
                case JTokenType.Boolean:
                    return Cell.NewBoolean((Boolean)value.Value);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return Cell.Nothing;
                case JTokenType.Date:
                    // For a DateTimeOffset only the DateTime part is kept and the offset is
                    // dropped. Its ticks are checked against fixed bounds before ToOADate, and a
                    // value outside them becomes an Error that shows the round-trip "o" form.
                    DateTime d = value.Value is DateTimeOffset dateTimeOffset ? dateTimeOffset.DateTime : (DateTime)value.Value;
                    long ticks = d.Ticks;
                    bool valid = ticks >= 31241376000000000L && ticks <= 3155378975999999999L;
                    if (valid) {
                        return Cell.NewNumber(Convert.ToDecimal(d.ToOADate()));
                    }
                    return Cell.NewError("Value is out of allowed OADate Range: " + d.ToString("o"));
                default:
                    // Any remaining token type is rendered as compact JSON text.
                    return Cell.NewText(value.ToString(Formatting.None));
            }
        }

        /// <summary>
        /// Case order matters. The OADate check runs first and only applies when
        /// insertOadatesAsDates is set. Next, whole numbers become Int64 values so that 3.0 is
        /// written as 3, and any other number stays decimal. An FSharpOption None is represented as
        /// null, so the "is" patterns match only Some.
        /// </summary>
        public static JValue convertCell(bool insertOadatesAsDates, Cell cell)
        {
            switch (cell)
            {
                case Cell.Number n when Helper.getAsDate(n.Item) is FSharpOption<DateTime> dt1 && insertOadatesAsDates:
                    return new JValue(dt1.Value.ToString("o"));
                case Cell.Number n when Helper.getAsWhole(n.Item) is FSharpOption<Int64> wholeNumber1:
                    return new JValue(wholeNumber1.Value);
                case Cell.Number n:
                    return new JValue(n.Item);
                case Cell.Boolean b:
                    return new JValue(b.Item);
                case Cell.Text t:
                    return new JValue(t.Item);
                case Cell.Error e:
                    // Error cells are written as JSON strings of their formatted item.
                    return new JValue(String.Format("{0}",e.Item));
                // A Nothing cell becomes JSON null.
                case Cell _ when cell.IsNothing:
                    return JValue.CreateNull();
                default:
                    throw new MatchFailureException("Unable to perform case with provided cell", 125, 14);
            }
        }

        /// <summary>
        /// Swaps square brackets for braces so the returned name contains no bracket characters.
        /// For example, "a['b.c']" becomes "a{'b.c'}"; the quotes are kept.
        /// </summary>
        public static string sanitizeJsonPath(string jsonPath)
        {
            if (jsonPath == null) { throw new ArgumentNullException("jsonPath cannot be null");  }
            else
            {
                return jsonPath.Replace('[', '{').Replace(']', '}');
            }
        }

        /// <summary>
        /// Returns the index of the first '.' at or after startIndex that is not inside a "['...']"
        /// segment, or -1. Example: for "['a.b'].c" from 0, the dot at 3 lies after the opener at
        /// 0, the closer is found at 5, the search restarts at 7, and 7 is returned.
        /// </summary>
        public static int getFirstNonEscapedDotIndex(string path, int startIndex)
        {
            while (true)
            {
                var index = path.IndexOf(JSON_PATH_SEPARATOR_CHAR, startIndex);

                // if '.' not found, then exit loop
                if (index < 0)
                {
                    return -1;
                }

                // if '.' comes before any [' open escaper, then return it
                int prevOpenEscapeIndex = path.IndexOf(JSON_PATH_OPEN_ESCAPER, startIndex);
                if (prevOpenEscapeIndex < 0 || index < prevOpenEscapeIndex)
                {
                    return index;
                }

                // search for '] index past the open escaper index
                int currOpenEscapeIndex = prevOpenEscapeIndex + 2;
                int nextCloseEscapeIndex = -1;
                bool nextCloseEscapeLoop = true;
                while (nextCloseEscapeLoop)
                {
                    // A "']" preceded by a single backslash is escaped and skipped. After a double
                    // backslash, the backslash itself is escaped, so the closer counts.
                    nextCloseEscapeIndex = path.IndexOf(JSON_PATH_CLOSE_ESCAPER, currOpenEscapeIndex);

                    // if not found - exit, else if close escaper not escaped, then found close escaper
                    if (nextCloseEscapeIndex < 0)
                    {
                        nextCloseEscapeLoop = false;
                    } else if (path[nextCloseEscapeIndex - 1] != JSON_PATH_ESCAPE_CHAR || path[nextCloseEscapeIndex - 2] == JSON_PATH_ESCAPE_CHAR)
                    {
                        nextCloseEscapeLoop = false;
                    }
                    else
                    {
                        // Moves past the escaped closer and keeps looking for a real one.
                        currOpenEscapeIndex = nextCloseEscapeIndex + 2;
                    }

                }

                // if ']' not found, then exit invalid path
                if (nextCloseEscapeIndex < 0)
                {
                    // An unterminated quoted segment is reported as -1, the same as when no dot is
                    // found.
                    return -1;
                } else // found close escaper - ']
                {
                    startIndex = nextCloseEscapeIndex + 2;
                    continue; // loop back to newly starting index - important for strings like this: ['a.b']['d.c']['1.23']
                }
            }

        }

        /// <summary>
        /// Returns false for an out-of-range index instead of throwing, which lets the unescaper
        /// peek at i + 1 at the end of the string.
        /// </summary>
        internal static bool IsCharAt(string text, int index, char ch) {
            if (index < 0 || index >= text.Length) {
                return false;
            }
            return text[index] == ch;
        }

        /// <summary>
        /// Removes "['" and "']" and, only inside quoted segments, turns a backslash plus a
        /// character into that character. For example, "['x.y'].z" becomes "x.y.z". Backslashes
        /// outside quotes, and a trailing lone backslash, are copied as they are. An unclosed
        /// segment simply runs to the end of the string.
        /// </summary>
        public static string unescapeSimpleJsonPath(string jsonPath)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            bool bracketMode = false;
            while (i < jsonPath.Length)
            {
                if (bracketMode)
                {
                    if (IsCharAt(jsonPath, i, JSON_PATH_ESCAPE_CHAR) && i + 1 < jsonPath.Length)
                    {
                        sb.Append(jsonPath[i + 1]);
                        i += 2;
                    }
                    else if (IsCharAt(jsonPath, i, JSON_PATH_CLOSE_ESCAPER[0]) && IsCharAt(jsonPath, i+1, JSON_PATH_CLOSE_ESCAPER[1]))
                    {
                        bracketMode = false;
                        i += JSON_PATH_CLOSE_ESCAPER.Length;
                    }
                    else
                    {
                        sb.Append(jsonPath[i]);
                        i++;
                    }
                }
                else
                {
                    if (IsCharAt(jsonPath, i, JSON_PATH_OPEN_ESCAPER[0]) && IsCharAt(jsonPath, i+1, JSON_PATH_OPEN_ESCAPER[1]))
                    {
                        bracketMode = true;
                        i+=JSON_PATH_OPEN_ESCAPER.Length;
                    }
                    else
                    {
                        sb.Append(jsonPath[i]);
                        i++;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// With removePath, only the unescaped text after the last non-escaped dot is kept, falling
        /// back to the last segment of baseJsonPath when that text is empty. Otherwise a non-empty
        /// base is prefixed. Example: "x" with base "root" gives "root.x", and "['a.b']" with base
        /// "root" gives "root{'a.b'}" after sanitizing.
        /// </summary>
        public static string getParsedFieldName(string fieldName, string baseJsonPath, bool removePath)
        {
            string collectFieldName = fieldName;

            if (removePath)
            {
                string simpleFieldName = collectFieldName;
                // A negative index means there is no separator, so the whole name is kept.
                int dotIndex = getLastNonEscapedDotIndex(simpleFieldName);
                var simpleName = dotIndex >= 0 ? simpleFieldName.Substring(dotIndex + 1) : simpleFieldName;
                collectFieldName = unescapeSimpleJsonPath(simpleName);

                // Defaults to baseJsonPath if fieldName item is empty string
                if (string.Equals(collectFieldName, String.Empty))
                {
                    dotIndex = getLastNonEscapedDotIndex(baseJsonPath);
                    // The base segment is used as it is, without unescaping.
                    var simpleBaseJsonPath = dotIndex >= 0 ? baseJsonPath.Substring(dotIndex + 1) : baseJsonPath;
                    collectFieldName = simpleBaseJsonPath;
                }
            }
            else if(!string.Equals(baseJsonPath,String.Empty))
            {
                collectFieldName = unescapeSimpleJsonPath(collectFieldName);

                // Defaults to baseJsonPath if fieldName item is empty string
                if (string.Equals(collectFieldName, String.Empty))
                {
                    collectFieldName = baseJsonPath;
                } else if (fieldName.StartsWith(JSON_PATH_OPEN_ESCAPER)) //string is already escaped as a path
                {
                    // A field that is already quoted is appended in its original escaped form,
                    // with no dot, so its inner dots are not read as separators.
                    collectFieldName = baseJsonPath + fieldName;
                }
                else
                {
                    collectFieldName = baseJsonPath + '.' + collectFieldName;
                }
            }
            else {
                collectFieldName = unescapeSimpleJsonPath(collectFieldName);
            }
            // When both the field and the base are empty, the name becomes "value", and this
            // overrides the result of whichever branch ran above.
            if (string.Equals(baseJsonPath, String.Empty) && string.Equals(fieldName, String.Empty))
            {
                collectFieldName = "value";
            }
            return sanitizeJsonPath(collectFieldName);
        }

        /// <summary>getParsedFieldName for each field name, in order.</summary>
        public static string[] getParsedFieldNames(System.Collections.Generic.IEnumerable<string> fieldNames, string baseJsonPath, bool removePath)
        {
            return fieldNames.Select(fieldName => getParsedFieldName(fieldName, baseJsonPath, removePath)).ToArray();
        }

    }

}
