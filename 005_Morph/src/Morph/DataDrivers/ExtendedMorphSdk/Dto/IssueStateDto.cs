/*
 * One issue state with a string id, label and icon. It has the same shape as IssueTypeDto without
 * the PossibleStateIds array.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueStateDto {
		public IssueStateDto() {
		}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "label")]
		public string Label { get; set; }
		[DataMember(Name = "icon")]
		public string Icon { get; set; }
	}
}
