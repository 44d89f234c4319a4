/*
 * Request body that names an issue and a target board, both as Guid values under camelCase keys.
 */
using System;
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class ForwardIssueRequestDto {
		public ForwardIssueRequestDto() {
		}
		[DataMember(Name = "issueId")]
		public Guid IssueId { get; set; }
		[DataMember(Name = "targetBoardId")]
		public Guid TargetBoardId { get; set; }
	}
}
