/*
 * Json-serializable cache records describe an object by its API name, field names, and parent and
 * child relationships, each with a timestamp. Each relationship holds further object descriptors,
 * so the records form a graph that may loop back on itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Salesforce
{
	/// <summary>
	/// IsReference on the type makes Json.NET write $id and $ref for descriptors. A descriptor
	/// reached through several relationships is then stored once, and cyclic graphs survive a round
	/// trip. The list properties set IsReference=false, so only the descriptors themselves are
	/// tracked.
	/// </summary>
	[JsonObject(IsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Serialize)]
	public class CachedObjectDescriptor
	{
		[JsonProperty("apiName")]
		public string QualifiedApiName { get; set; }

		[JsonProperty("fields", IsReference = false)]
		public List<string> FieldNames { get; set; } = new List<string>();

		[JsonProperty("parents", IsReference = false, ReferenceLoopHandling = ReferenceLoopHandling.Serialize)]
		public List<CachedRelationDescriptor> ParentRelationships { get; set; } = new List<CachedRelationDescriptor>();

		[JsonProperty("children", IsReference = false, ReferenceLoopHandling = ReferenceLoopHandling.Serialize)]
		public List<CachedRelationDescriptor> ChildRelationships { get; set; } = new List<CachedRelationDescriptor>();

		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }

	}

	[JsonObject(IsReference = true, ItemReferenceLoopHandling = ReferenceLoopHandling.Serialize)]
	public class CachedRelationDescriptor
	{
		[JsonProperty("relName")]
		public string RelationshipName { get; set; }

		[JsonProperty("relatedObjects", IsReference = false, ReferenceLoopHandling = ReferenceLoopHandling.Serialize)]
		public CachedObjectDescriptor[] RelatedObjects { get; set; } = Array.Empty<CachedObjectDescriptor>();

		[JsonProperty("fieldName")]
		public string FieldName { get; set; }

		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }
	}
}
