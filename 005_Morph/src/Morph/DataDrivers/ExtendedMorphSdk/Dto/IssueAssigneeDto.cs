/*
 * Contract for an issue's assignee, identified by a string id and a user name.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueAssigneeDto {
		public IssueAssigneeDto() {
		}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "userName")]
		public string UserName { get; set; }
	}
}
