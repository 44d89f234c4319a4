/*
 * Newtonsoft.Json converter that writes a UserId as its AsString() form and reads it back from a
 * JSON string token. ReadJson yields null for JSON null and for any non-string token, such as a
 * number.
 */
using Morph.Server.FSLogic.Models;
using Newtonsoft.Json;

namespace Morph.Server.WebConsole.JsonConverters
{
  public class UserIdJsonConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      writer.WriteValue(((UserId) value).AsString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.TokenType != JsonToken.Null)
      {
        var jToken = new Newtonsoft.Json.Linq.JValue(reader.Value);
        if (reader.TokenType == JsonToken.String)
          return UserId.FromString((string) jToken);
      }

      return null;
    }

    public override bool CanConvert(Type objectType)
    {
      return typeof(UserId) == objectType;
    }
  }
}
