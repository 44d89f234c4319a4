using System;
using System.Collections.Generic;
using Morph.DataDrivers.OAuth2.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.OAuth2.Dto
{
	/// <summary>
	/// Reads a JSON token reply as its key/value pairs (each value as text, an object or array as its JSON)
	/// and fills the model through <see cref="ICanDeserializeFromDict.SetProperties"/>, so fields that
	/// are not standard are kept as well.
	/// </summary>
	public class OAuthCustomFieldsConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return typeof(ICanDeserializeFromDict).IsAssignableFrom(objectType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var json = JObject.Load(reader);
			var dict = new Dictionary<string, string>();
			foreach (var property in json.Properties())
			{
				var value = property.Value;
				dict[property.Name] = value.Type switch
				{
					JTokenType.Null => null,
					JTokenType.Object or JTokenType.Array => value.ToString(Formatting.None),
					_ => value.ToString(),
				};
			}

			var result = (ICanDeserializeFromDict)(existingValue ?? Activator.CreateInstance(objectType));
			result.SetProperties(dict);
			return result;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
