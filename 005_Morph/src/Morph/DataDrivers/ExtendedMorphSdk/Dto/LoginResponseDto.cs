/*
 * Response contract that holds one token string under the key "token".
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class LoginResponseDto {
		public LoginResponseDto() {
		}
		[DataMember(Name = "token")]
		public string Token { get; set; }
	}
}
