/*
 * Data contract for one named parameter carrying an array of string values.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class BoardShortcutParameterDto
{
	[DataMember(Name = "name")]
	public string? Name { get; set; }

	/// <summary>
	/// Individual entries may be null, as the string? element type allows.
	/// </summary>
	[DataMember(Name = "values")]
	public string?[] Values { get; set; }
}
