/*
 * Json.NET converter that loads a Deal object into a JObject. It collects every property whose
 * name matches the custom-field pattern into a dictionary of CustomFieldRecord, plus every other
 * property whose name begins with that name. It then lets the serializer populate the Deal's
 * regular members and attaches the dictionary; writing is not supported.
 */
using Morph.DataDrivers.Pipedrive.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


/// <summary>
/// Custom fields could be extracted from Deal item insted of a separate request. Real format of 
/// serialized data is [ item1 ... copyOfItem1WithAppendedSuffix1 ... itemN ... copyOfItemNWithAppendedSuffixN ... ].
/// This converter extracts custom fields from Deal items and assigns them to the custom fields of the deal.
/// </summary>
internal sealed partial class DealCustomFieldConverter: JsonConverter {
	public DealCustomFieldConverter() {
	}
	static readonly Regex customFieldNameRegex = new Regex(RX, RegexOptions.Compiled | RegexOptions.Singleline);

	public override bool CanConvert(
		Type? objectType) {
		return typeof(Deal).IsAssignableFrom(objectType);
	}

	static bool IsCustomFieldName(
		in string? name) {
		// The comparisons fold left to right into true, false, true and then equal the last
		// operand. The condition is therefore just "name is not null or empty", which keeps
		// IsMatch from receiving null.
		return false == false == false == false == (false == string.IsNullOrEmpty(name))
			&& customFieldNameRegex.IsMatch(name);
	}
	

	/// <summary>
	/// Null-like tokens succeed with a null value, and objects yield their currency property as
	/// text, failing if it is absent. Numbers become decimal; Boolean, Array and other kinds fail,
	/// so that property is skipped.
	/// </summary>
	static bool TryReadValue(
		in JProperty? property,
		out object? value) {
		JToken? token = property?.Value;
		value = null;
		if (token == null) return false;
		switch (token.Type) {
			case JTokenType.None:
			case JTokenType.Null:
			case JTokenType.Undefined:
				value = null;
				return true; 
			case JTokenType.Object:
				if (token is JObject obj)
				{
					value = obj.Property("currency")?.Value?.ToString();
					return value != null; 
				}
				break;
			case JTokenType.Integer:
			case JTokenType.Float:
				value = (decimal)token;
				return true; 
			case JTokenType.String:
				value = token.ToString(); 
				return true; 
		}
		return false;
	}
	

	public override object? ReadJson(
		JsonReader reader,
		Type objectType,
		object? existingValue,
		JsonSerializer serializer) {
		var dictionary = new Dictionary<
			string,
			CustomFieldRecord> { };
		JObject o = JObject.Load(reader);
		foreach (JProperty p in o.Properties()) {
			if (IsCustomFieldName(p.Name) && TryReadValue(p, out object? v)) {
				dictionary[p.Name] = new CustomFieldRecord(v);
				foreach (JProperty propertyWithSuffix in o.Properties().Where(
					s => s.Name != p.Name && s.Name.StartsWith(p.Name))) {
					if (TryReadValue(
						propertyWithSuffix,
						out object? val)) {
						dictionary[propertyWithSuffix.Name] = new CustomFieldRecord(val);
					}
				}
			}
		}
		Deal deal = new Deal();
		// Load has consumed the original reader, so the Deal is filled from a new reader over the
		// buffered object. CustomFields is assigned afterwards and replaces whatever Populate set.
		serializer.Populate(o.CreateReader(), deal);
		deal.CustomFields = dictionary;
		return deal;
	}

	public override void WriteJson(
		JsonWriter? writer,
		object? value,
		JsonSerializer? serializer)
	{
		throw new NotSupportedException();
	}
}
