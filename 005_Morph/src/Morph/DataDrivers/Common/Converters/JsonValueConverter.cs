/*
 * Writes one JSON scalar into an IProtoColumn, from either a Newtonsoft JValue or a
 * System.Text.Json JsonElement. Each token kind maps to a column call: nothing, boolean, decimal,
 * big integer, double, date-time, text or error. The flag addOutOfRangeAsText is passed on
 * unchanged to AddBigInteger and AddDouble. The JValue path writes anything it does not recognise
 * as compact text, while the JsonElement path throws for objects, arrays and unknown kinds.
 */
using Morph.CSContracts.Exceptions;
using System;
using System.Text.Json;
using Morph.CSContracts;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Morph.DataDrivers.Common.Converters
{
    public static class JsonValueConverter
    {

        /// <summary>
        /// Adds the Newtonsoft.Json LINQ JValue type to the column
        /// </summary>
        public static void AddJValue(IProtoColumn protoColumn, JValue value, bool addOutOfRangeAsText)
        {
            // A null JValue makes value?.Type null, so it lands in the first case and adds
            // nothing.
            switch (value?.Type)
            {
                //null and undefined
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    protoColumn.AddNothing();
                    break;

                //primitive types
                case JTokenType.Boolean:
                    var boolval = (bool?)value.Value;
                    protoColumn.Add(boolval!.Value);
                    break;
                case JTokenType.Float:
                    // Float tokens go to the column as decimal, converted with ToObject.
                    var decval = value.ToObject<decimal>();
                    protoColumn.Add(decval);
                    break;
                case JTokenType.Integer:
                    var valval = value.Value;
                    // Newtonsoft keeps integers too large for long as BigInteger, so those are
                    // handled separately from ordinary long values.
                    switch (valval)
                    {
                        case System.Numerics.BigInteger bigint:
                            protoColumn.AddBigInteger(bigint, addOutOfRangeAsText);
                            break;
                        case long longval:
                            // A long is widened to decimal, so 42L is added as 42m.
                            protoColumn.Add(Convert.ToDecimal(longval));
                            break;
                        default:
                            protoColumn.Add(Convert.ToDecimal((long?)value.Value));
                            break;
                    }

                    break;
                case JTokenType.Date:
                    var dateval = (DateTime?)value.Value;
                    protoColumn.AddDateTime(dateval!.Value);
                    break;
                //treat as text
                case JTokenType.String:
                    // ToString on a string JValue returns the bare text, whereas the default
                    // branch's JSON formatting would add quotes.
                    protoColumn.Add(value.ToString());
                    break;

                //complex and other types
                default:
                    // The remaining token kinds are written as their compact JSON text.
                    protoColumn.Add(value.ToString(Formatting.None));
                    break;
            }
        }

        public static void AddJsonElement(IProtoColumn protoColumn, JsonElement value, bool addOutOfRangeAsText)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    // Decimal is tried first to keep exact digits, so 0.1 stays 0.1m. Only numbers
                    // outside decimal range, such as 1e300, fall through to double.
                    if (value.TryGetDecimal(out var dec))
                    {
                        protoColumn.Add(dec);
                    }
                    else if (value.TryGetDouble(out var d) && !double.IsNaN(d)  && !double.IsInfinity(d))
                    {
                        protoColumn.AddDouble(d, addOutOfRangeAsText);
                    }
                    else
                    {
                        // A number that fits neither a decimal nor a finite double, such as 1e400,
                        // is stored as an error carrying its raw text.
                        var raw = value.GetRawText();
                        protoColumn.AddError("Invalid enum value: " + raw);
                    }
                    break;
                case JsonValueKind.Null:
                    protoColumn.AddNothing();
                    break;
                case JsonValueKind.String:
                    {
                        if (value.TryGetDateTime(out var dtOriginal))
                        {
                            var dt = dtOriginal;
                            // A string parsed as local time, which happens when it carries an
                            // offset, is converted to UTC first.
                            if (dt.Kind == DateTimeKind.Local)
                                dt = dt.ToUniversalTime();
                            if (dt.TimeOfDay != TimeSpan.Zero)
                            {
                                protoColumn.AddDateTime(dt);
                            }
                            else
                            {
                                // At midnight, a short date-only string such as yyyy-MM-dd (10
                                // chars) stays text, while longer forms such as
                                // yyyy-MM-ddT00:00:00 become date-times.
                                var str = value.GetString();
                                if (str.Length <= 10)
                                    protoColumn.Add(str);
                                else
                                    protoColumn.AddDateTime(dt);
                            }
                        }
                        else
                        {
                            // Strings that do not parse as dates are kept as plain text.
                            protoColumn.Add(value.GetString());
                        }
                        break;
                    }
                case JsonValueKind.False:
                case JsonValueKind.True:
                    protoColumn.Add(value.GetBoolean());
                    break;
                case JsonValueKind.Object:
                case JsonValueKind.Array:
                    throw new ArgumentException("Using JSON arrays and Objects is not supported", nameof(value));
                default:
                    // Any other kind, such as Undefined, is rejected.
                    throw new UnsupportedEnumValueException(value.ValueKind);
            }
        }
    }
}
