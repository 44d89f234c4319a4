/*
 * Data contract that wraps a single board code string under the key "code".
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class FreeBoardCodeDto {
		public FreeBoardCodeDto() {}
		[DataMember(Name = "code")]
		public string Code { get; set; }
	}
}
