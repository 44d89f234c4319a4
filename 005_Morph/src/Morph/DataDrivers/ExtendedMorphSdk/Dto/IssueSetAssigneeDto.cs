/*
 * Has the same members and wire keys as IssueAssigneeDto, but is a distinct request type.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueSetAssigneeDto {
		public IssueSetAssigneeDto() {
		}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "userName")]
		public string UserName { get; set; }
	}
}
