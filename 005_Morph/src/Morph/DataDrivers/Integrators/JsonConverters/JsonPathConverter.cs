using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Integrators.JsonConverters
{
    /// <summary>
    /// Lets a DTO name a nested JSON value by a dotted path in its JsonProperty name
    /// ("status.1.name" reads the "name" of object "1" within object "status"). A property without
    /// JsonProperty is read by its own name; a path that is not in the JSON leaves the property at
    /// its default. Writing builds the nested objects back from the same paths.
    /// </summary>
    public class JsonPathConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var source = JObject.Load(reader);
            var target = existingValue ?? Activator.CreateInstance(objectType);

            foreach (var property in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanWrite))
            {
                if (property.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                    continue;

                var token = source.SelectToken(PathOf(property));
                if (token == null || token.Type == JTokenType.Null)
                    continue;

                property.SetValue(target, token.ToObject(property.PropertyType, serializer));
            }

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var result = new JObject();

            foreach (var property in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead))
            {
                if (property.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                    continue;

                var propertyValue = property.GetValue(value);
                var parts = PathOf(property).Split('.');
                var current = result;

                for (var i = 0; i < parts.Length - 1; i++)
                {
                    if (current[parts[i]] is not JObject next)
                    {
                        next = new JObject();
                        current[parts[i]] = next;
                    }
                    current = next;
                }

                current[parts[parts.Length - 1]] = propertyValue == null ? JValue.CreateNull() : JToken.FromObject(propertyValue, serializer);
            }

            result.WriteTo(writer);
        }

        private static string PathOf(PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<JsonPropertyAttribute>();
            return attribute?.PropertyName ?? property.Name;
        }
    }
}
