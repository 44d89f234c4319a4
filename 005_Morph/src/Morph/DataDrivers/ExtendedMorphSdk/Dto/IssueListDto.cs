/*
 * One batch of issues with a total item count and a HasMore flag. Items defaults to an empty
 * array.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueListDto {
		public IssueListDto() {
		}
		[DataMember(Name = "items")]
		public IssueDto[] Items { get; set; } = [];
		[DataMember(Name = "totalItemsCount")]
		public int TotalItemsCount { get; set; }
		[DataMember(Name = "hasMore")]
		public bool HasMore { get; set; }
	}
}
