/*
 * System-level state of an issue, made up of a type string and a UTC timestamp kept as a string.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueSystemStateDto {
		public IssueSystemStateDto() {
		}
		/// <summary>
		/// These are the known values for Type. Nothing in this class enforces them.
		/// </summary>
		public static class IssueSystemStateTypes {
			public const string Snoozed = "Snoozed";
			public const string Active = "Active";
			public const string Archived = "Archived";
		}
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "dateTimeUTC")]
		public string DateTimeUTC { get; set; }
	}
}
