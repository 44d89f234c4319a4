/*
 * One page of issues plus string cursors for the next and previous pages. Items starts as an empty
 * array for instances built in code.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueListCursorDto {
		public IssueListCursorDto() {
		}
		[DataMember(Name = "items")]
		public IssueDto[] Items { get; set; } = [];
		[DataMember(Name = "nextCursor")]
		public string NextCursor { get; set; }
		[DataMember(Name = "previousCursor")]
		public string PreviousCursor { get; set; }
	}
}
