/*
 * Carries one JSON path string with two enum classifications, and converts implicitly to and from
 * an equivalent named tuple, so callers can build or deconstruct it as a tuple.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json.JsonPath
{
	public struct JsonPathInfo
	{
		public string JsonPath;

		public JsonPathType JsonPathType;
		public JsonPathTokensType JsonPathTokensType;

		public JsonPathInfo(string jsonPath, JsonPathType jsonPathType, JsonPathTokensType jsonPathTokensType)
		{
			if (jsonPath == null) { throw new ArgumentNullException(nameof(jsonPath)); }

			this.JsonPath = jsonPath;
			this.JsonPathType = jsonPathType;
			this.JsonPathTokensType = jsonPathTokensType;
		}

		/// <summary>
		/// Casts to the named tuple and uses the tuple's ToString, giving text such as "(path,
		/// pathType, tokensType)".
		/// </summary>
		public override string ToString() => (((string JsonPath, JsonPathType JsonPathType, JsonPathTokensType JsonPathTokensType))this).ToString();

		#region Conversion operators

		public static implicit operator (string JsonPath, JsonPathType JsonPathType, JsonPathTokensType JsonPathTokensType)(JsonPathInfo p)
		{
			return (p.JsonPath, p.JsonPathType, p.JsonPathTokensType);
		}

		/// <summary>
		/// Goes through the constructor, so a tuple with a null path throws ArgumentNullException.
		/// </summary>
		public static implicit operator JsonPathInfo((string JsonPath, JsonPathType JsonPathType, JsonPathTokensType JsonPathTokensType) t)
		{
			return new JsonPathInfo(t.JsonPath, t.JsonPathType, t.JsonPathTokensType);
		}

		#endregion
	}
}
