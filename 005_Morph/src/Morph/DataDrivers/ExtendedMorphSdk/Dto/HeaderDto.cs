/*
 * Serializable pair of name and value strings, mapped to the lowercase keys "name" and "value".
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class HeaderDto {
		public HeaderDto() {}
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "value")]
		public string Value { get; set; }
	}
}
