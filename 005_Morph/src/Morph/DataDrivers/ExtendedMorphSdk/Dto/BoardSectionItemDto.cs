/*
 * Data contract for one item inside a board section, serialized under the camel-case names in its
 * DataMember attributes. TypeCode is a plain string. The nested BoardSectionItemTypes and
 * SpeedDialServerPathItemTypes classes hold string constants whose names match TypeCode and
 * ServerPathType. The class enforces none of these values, so any member may be set or null
 * whatever TypeCode holds. The computed MetricValue and StateValue are separate objects that carry
 * their own error lists and update times.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class BoardSectionItemDto
{
	/// <summary>Type of the section item.</summary>
	[DataMember(Name = "typeCode")]
	public string TypeCode { get; set; } = string.Empty;

	/// <summary>Icon of the item to display.</summary>
	[DataMember(Name = "icon")]
	public string? Icon { get; set; } = string.Empty;

	/// <summary>ID of the catalog item.</summary>
	[DataMember(Name = "catalogItemId")]
	public System.Nullable<Guid> CatalogItemId { get; set; }

	/// <summary>
	/// Unlike most neighbouring strings it has no nullable annotation, and nothing here assigns it.
	/// </summary>
	[DataMember(Name = "catalogItemResultTypeCode")]
	public string CatalogItemResultTypeCode { get; set; }

	/// <summary>User-defined display name of the item.</summary>
	[DataMember(Name = "displayName")]
	public string? DisplayName { get; set; }

	/// <summary>Shared memory key that the value should be retrieved from.</summary>
	[DataMember(Name = "sharedMemoryKey")]
	public string? SharedMemoryKey { get; set; }

	/// <summary>How the current metric values should be formatted.</summary>
	[DataMember(Name = "formatDefinition")]
	public CatalogMetricFormatDto? FormatDefinition { get; set; }

	/// <summary>Rules defining how the current state should be computed.</summary>
	[DataMember(Name = "rules")]
	public CatalogStateRuleDto[]? Rules { get; set; }

	[DataMember(Name = "metricValue")]
	public CatalogComputedMetricDto? MetricValue { get; set; }

	[DataMember(Name = "stateValue")]
	public CatalogComputedStateDto? StateValue { get; set; }

	/// <summary>
	/// Unlike the other nullable flags, it starts as false rather than null when the object is
	/// built in code.
	/// </summary>
	[DataMember(Name = "isMissing")]
	public System.Nullable<bool> IsMissing { get; set; } = new System.Nullable<bool>(false);

	[DataMember(Name = "useNonDefaultParameters")]
	public System.Nullable<bool> UseNonDefaultParameters { get; set; }

	[DataMember(Name = "promptForParameters")]
	public System.Nullable<bool> PromptForParameters { get; set; }

	/// <summary>
	/// Each entry pairs one parameter name with an array of string values.
	/// </summary>
	[DataMember(Name = "parameters")]
	public BoardShortcutParameterDto[]? Parameters { get; set; }

	[DataMember(Name = "serverPath")]
	public string? ServerPath { get; set; }

	[DataMember(Name = "serverPathType")]
	public string? ServerPathType { get; set; }

	[DataMember(Name = "url")]
	public string? Url { get; set; }

	[DataMember(Name = "label")]
	public string? Label { get; set; }

	[DataMember(Name = "incomplete")]
	public System.Nullable<bool> Incomplete { get; set; }

	[DataMember(Name = "configurationError")]
	public string? ConfigurationError { get; set; }

	/// <summary>Lists supported types of these section items.</summary>
	public static class BoardSectionItemTypes
	{
		/// <summary>
		/// Constants are the exact wire strings, and they differ from the constant names. For
		/// example, MetricSectionItem is "metric" and SharedMemorySectionItem is
		/// "sharedMemoryMetric", so compare TypeCode against the constants themselves.
		/// </summary>
		public const string Placeholder = "placeholder";

		public const string MetricSectionItem = "metric";

		public const string SharedMemorySectionItem = "sharedMemoryMetric";

		public const string StateSectionItem = "state";

		public const string SharedMemoryStateSectionItem = "sharedMemoryState";

		public const string SpeedDialCatalogItem = "speedDialCatalog";

		public const string SpeedDialServerPathItem = "speedDialServerPath";

		public const string SpeedDialUrlItem = "speedDialUrl";
	}

	public static class SpeedDialServerPathItemTypes
	{
		/// <summary>
		/// Lowercase wire values: ServerFolder is "folder" and ServerFile is "file".
		/// </summary>
		public const string ServerFolder = "folder";

		public const string ServerFile = "file";
	}
}
