/*
 * Describes what started an operation as a set of strings: type, subtype, detail, authentication
 * type, role and IP address.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public sealed class InitiatorContextDto {
		public InitiatorContextDto() {
		}
		/// <summary>
		/// The wire keys are short ("it", "ist", "idt", "auth"), so payload keys differ from the
		/// property names.
		/// </summary>
		[DataMember(Name = "it")]
		public string InitiatorType { get; set; }
		[DataMember(Name = "ist")]
		public string InitiatorSubType { get; set; }
		[DataMember(Name = "idt")]
		public string InitiatorDetail { get; set; }
		[DataMember(Name = "auth")]
		public string AuthenticationType { get; set; }
		[DataMember(Name = "role")]
		public string Role { get; set; }
		[DataMember(Name = "ip")]
		public string IP { get; set; }
	}
}
