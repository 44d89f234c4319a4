using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	/// <summary>
	/// Reads a JSON reply object into a model through <see cref="ICanDeserializeFromDict.SetProperties"/>, so that
	/// every field of the reply, the standard ones and the provider's own, reaches the model as text. A string
	/// value is taken as it is, a null as null, any other value as its JSON text.
	/// </summary>
	public class OAuthCustomFieldsConverter : JsonConverter
	{
		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType) => typeof(ICanDeserializeFromDict).IsAssignableFrom(objectType);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			var json = JObject.Load(reader);
			var dict = new Dictionary<string, string>();
			foreach (var property in json.Properties())
			{
				var value = property.Value;
				dict[property.Name] = value.Type switch
				{
					JTokenType.Null => null,
					JTokenType.String => (string)value,
					_ => value.ToString(Formatting.None)
				};
			}

			var model = (ICanDeserializeFromDict)(existingValue ?? Activator.CreateInstance(objectType));
			model.SetProperties(dict);
			return model;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
