using Morph.CSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

/// <remarks>
/// Reads minimum DateTime values as null.
/// </remarks>
internal sealed class SafeIsoDateTimeConverter : IsoDateTimeConverter
{
    /// <summary>
    /// Read an item from json
    /// </summary>
    /// <param name="reader">json stream reader</param>
    /// <param name="objectType">type of target</param>
    /// <param name="existingValue">Existing</param>
    /// <param name="serializer">serializer</param>
    /// <returns>The object</returns>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Values starting with the minimum date 0001-01-01 read as null, so the target must accept
        // null.
        if (reader.Value?.ToString()?.StartsWith("0001-01-01") == true
            || (reader.Value is DateTime date && date.Date == DateTime.MinValue.Date))
            return null;

        return base.ReadJson(reader, objectType, existingValue, serializer);
    }
}
