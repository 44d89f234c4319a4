/*
 * Deserializes the abstract AccessControlModel from JSON by reading the object's "Type" property
 * and converting the whole object to the concrete model that value names. Writing is switched off
 * through CanWrite, so serialization falls back to the default behaviour.
 */
using System;
using Morph.WebHook.ApiModels.WebTask;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.WebHook.Client
{
	public class AccessControlModelConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			// The exact type check means concrete subclasses are not routed back here when
			// ToObject converts them, so the converter is not re-entered.
			return objectType == typeof(AccessControlModel);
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
			// A missing "Type" property leaves type null, which makes TryParse fail and leads to
			// the ValidationException below.
			var type = typeProperty?.Value<string>().ToLower();

			// TryParse also accepts numeric text; for example "99" parses to an unnamed value and
			// ends in the default branch.
			if (Enum.TryParse<AccessControlType>(type, ignoreCase: true, out var identifier))
			{
				switch (identifier)
				{
					case AccessControlType.Anyone:
						// Passing the same serializer keeps its settings and other converters for
						// the nested members.
						return jsonObject.ToObject<AnyoneAccessModel>(serializer);
					case AccessControlType.SingleUse:
						return jsonObject.ToObject<SingleUseAccessModel>(serializer);
					case AccessControlType.Email:
						return jsonObject.ToObject<EmailBasedAccessModel>(serializer);
					default:
						throw new InvalidOperationException($"Deserialization not implemented for {nameof(AccessControlType)}.{identifier}");
				}
			}

			throw new ApiModels.Exceptions.ValidationException($"Unknown value '{type}' for WorkspaceDto.Type");
		}

		public override bool CanWrite => false;
	}
}
