/*
 * Serialized shape of a result whose only member is a field named token.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
	[DataContract]
	public class DeviceAuthCompletionResultDto
	{
		[DataMember(Name = "token")]
		public string Token { get; set; }
	}
}
