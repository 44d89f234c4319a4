/*
 * Groups an issue type array and an issue state array with an eTag string. Both arrays start empty
 * for instances built in code.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueSpaceSettingsDto {
		public IssueSpaceSettingsDto() {
		}
		[DataMember(Name = "issueTypes")]
		public IssueTypeDto[] IssueTypes { get; set; } = [];
		[DataMember(Name = "issueStates")]
		public IssueStateDto[] IssueStates { get; set; } = [];
		[DataMember(Name = "eTag")]
		public string eTag { get; set; }
	}
}
