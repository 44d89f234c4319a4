/*
 * Internal response contract whose only member is a boolean read from the key "isOk".
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	internal sealed class IsOkOrFailResponseDto {
		public IsOkOrFailResponseDto() {
		}
		[DataMember(Name = "isOk")]
		public bool IsOk { get; set; }
	}
}
