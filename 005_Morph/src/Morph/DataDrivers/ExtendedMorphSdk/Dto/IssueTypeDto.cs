/*
 * One issue type with a string id, label and icon, plus optional state ids.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueTypeDto {
		public IssueTypeDto() {
		}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "label")]
		public string Label { get; set; }
		[DataMember(Name = "icon")]
		public string Icon { get; set; }
		/// <summary>
		/// Setting EmitDefaultValue to false makes the serializer leave this key out when the array
		/// is null.
		/// </summary>
		[DataMember(Name = "possibleStateIds", EmitDefaultValue = false)]
		public string[] PossibleStateIds { get; set; }
	}
}
