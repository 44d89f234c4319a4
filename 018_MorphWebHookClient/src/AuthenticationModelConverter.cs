/*
 * Turns JSON into the abstract AuthenticationModel by reading its "Type" property,
 * case-insensitively, and converting to the concrete class for that value. Serialization is not
 * handled here because CanWrite is false.
 */
using System;
using Morph.WebHook.ApiModels.WebTask;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.WebHook.Client
{
	public class AuthenticationModelConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// The check compares against the base type only, so converting to a subclass with
			// ToObject does not call this converter again.
			return objectType == typeof(AuthenticationModel);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			var jsonObject = JObject.Load(reader);

			var typeProperty = jsonObject.GetValue("Type", StringComparison.OrdinalIgnoreCase);
			// When there is no "Type" property, type stays null, and the parse below fails into
			// the ValidationException.
			var type = typeProperty?.Value<string>().ToLower();

			// Numeric strings parse too, so "7" succeeds even without a matching case and triggers
			// the InvalidOperationException.
			if (Enum.TryParse<AuthenticationType>(type, ignoreCase: true, out var identifier))
			{
				switch (identifier)
				{
					case AuthenticationType.Microsoft:
						return jsonObject.ToObject<MicrosoftAccount>(serializer);
					case AuthenticationType.EMail:
						return jsonObject.ToObject<EMailAuthorized>(serializer);
					case AuthenticationType.PresumedUser:
						return jsonObject.ToObject<PresumedUserAuthorization>(serializer);
					default:
						throw new InvalidOperationException($"Deserialization not implemented for {nameof(AuthenticationType)}.{identifier}");
				}
			}

			throw new ApiModels.Exceptions.ValidationException($"Unknown value '{type}' for AuthenticationModel.Type");
		}

		public override bool CanWrite => false;
	}
}
