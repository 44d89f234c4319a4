/*
 * A named custom property on an issue, tagged with a type string and holding its value as text.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueCustomPropertyDto {
		public IssueCustomPropertyDto() {
		}
		/// <summary>
		/// Text is the only type constant defined here.
		/// </summary>
		public static class IssueCustomPropertyTypes {
			public const string Text = "Text";
		}
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "text")]
		public string Text { get; set; }
	}
}
