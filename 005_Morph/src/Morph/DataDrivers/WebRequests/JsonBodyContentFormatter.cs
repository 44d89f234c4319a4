/*
 * Turns a request's JSON body data into indented JSON text. FormatContent writes one object with a
 * member per key of the body's cell dictionary, and WriteJsonValue picks a JSON form from each
 * cell's case. Text that starts and ends like a JSON object or array is parsed and embedded as
 * structured JSON; any other text, or text that fails to parse, is written as a plain string.
 * ToJson follows the same parse-or-fall-back-to-string approach for single text values.
 */
#nullable disable
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Text;

namespace Morph.DataDrivers.WebRequests
{
    public class JsonBodyContentFormatter
    {
        /// <summary>
        /// Floats are parsed as decimal rather than double, so embedded numbers keep their written
        /// digits; for example 0.1 stays 0.1 instead of becoming the nearest double.
        /// </summary>
        private readonly JsonSerializerSettings JLEOptions = new JsonSerializerSettings() { FloatParseHandling = FloatParseHandling.Decimal };

        // Parses text into a JSON token; null and boolean words become JSON null and booleans,
        // text that is not valid JSON becomes a JSON string.
        private JToken ToJson(string content)
        {
            if (content == null)
            {
                return JToken.FromObject(JValue.CreateNull());
            }

            // Both comparisons ignore case, so any casing of either resource word gives a JSON
            // null.
            if (StringUtil.AreStringsEqualCaseInsensitive(content, Properties.Resources.JsonNullRepresentationNull) ||
                StringUtil.AreStringsEqualCaseInsensitive(content, Properties.Resources.JsonNullRepresentationNil))
            {
                // null is converted to a JSON null
                return JToken.FromObject(JValue.CreateNull());
            }

            // Added so an action interpreter user can explicitly give JSON type "false"
            if (StringUtil.AreStringsEqualCaseInsensitive(content, Properties.Resources.False))
            {
                return JToken.FromObject(false);
            }
            // Added so an action interpreter user can explicitly give JSON type "true"
            if (StringUtil.AreStringsEqualCaseInsensitive(content, Properties.Resources.True))
            {
                return JToken.FromObject(true);
            }

            try
            {
                // The text is wrapped in a resource prefix and suffix, deserialized, and the
                // member named by the item resource is read from the resulting object. If the
                // result is not an object, the 'as' cast gives null and the indexing throws, which
                // the catch below handles.
                return (((JsonConvert.DeserializeObject(Properties.Resources.JsonBodyContentPrefix + content + Properties.Resources.JsonBodyContentSuffix, JLEOptions)) as JObject)[Properties.Resources.JsonBodyContentItem]);
            }
            catch (Exception)
            {
                // Any failure, whether malformed text or a non-object result, keeps the original
                // text as a JSON string.
                return JToken.FromObject(content);
            }
        }

        /// <summary>
        /// Members are written in the dictionary's enumeration order, and an empty dictionary
        /// yields an empty object. The writer must be flushed before ToString so that buffered text
        /// reaches the StringBuilder.
        /// </summary>
        public string FormatContent(WebRequestBody.Json json)
        {
            var stringBuilder = new StringBuilder();
            using (var stringWriter = new System.IO.StringWriter(stringBuilder))
            using (var jsonWriter = new JsonTextWriter(stringWriter))
            {
                jsonWriter.Formatting = Formatting.Indented;
                jsonWriter.WriteStartObject();
                foreach (var dataItem in json.JsonData)
                {
                    WriteJsonName(jsonWriter, dataItem.Key);
                    WriteJsonValue(jsonWriter, dataItem.Value);
                }
                jsonWriter.WriteEndObject();
                jsonWriter.Flush();
                return stringBuilder.ToString();
            }
        }

        private void WriteJsonValue(JsonTextWriter jsonWriter, Cell cell)
        {
            // Checked before the type switch, so an empty cell of any case becomes JSON null.
            if (cell.IsNothing)
            {
                jsonWriter.WriteNull();
                return;
            }

            switch (cell)
            {
                case Cell.Number numberCell:
                    // Written raw so the number is unquoted; the invariant culture keeps '.' as
                    // the decimal separator whatever the machine's culture.
                    jsonWriter.WriteRawValue(numberCell.Item.ToString(CultureInfo.InvariantCulture));
                    break;

                case Cell.Text stringCell:
                    {
                        try
                        {
                            // The trimmed copy is used only for the bracket test; the untrimmed
                            // Item is what gets parsed or written.
                            var text = stringCell.Item.Trim();
                            if (text != string.Empty)
                            {
                                // Only matching outer delimiters count. For example, "[1,2]"
                                // becomes a JSON array, while "[1,2" and "{x]" stay strings.
                                if ((text[0] == '{' && text[text.Length - 1] == '}') || (text[0] == '[' && text[text.Length - 1] == ']'))
                                {
                                    (((JsonConvert.DeserializeObject(Properties.Resources.JsonBodyContentPrefix + stringCell.Item + Properties.Resources.JsonBodyContentSuffix, JLEOptions)) as JObject)[Properties.Resources.JsonBodyContentItem]).WriteTo(jsonWriter);
                                    // Leaves the switch so the plain-string write below is
                                    // skipped.
                                    break;
                                }
                            }
                            jsonWriter.WriteValue(stringCell.Item);
                        }
                        catch (Exception)
                        {
                            // Parsing fails before anything is written, so falling back to a
                            // string leaves the writer in a valid state.
                            jsonWriter.WriteValue(stringCell.Item);
                        }
                    }
                    break;

                case Cell.Boolean booleanCell:
                    jsonWriter.WriteValue(booleanCell.Item);
                    break;

                case Cell.Error _:
                    // An error cell aborts the whole body instead of being written as a value.
                    throw new Exception(Properties.Resources.WebErrorPropertyCannotBeWritten);

                default:
                    throw new UnsupportedCellTypeException(cell);
            }
        }

        private void WriteJsonName(JsonTextWriter jsonWriter, string name)
        {
            jsonWriter.WritePropertyName(name);
        }
    }
}
