/*
 * Response contract for listing gateway endpoints. The outer type wraps a "values" array, and each
 * item gives an endpoint's id, name and URL as plain strings.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public sealed class GatewayEndpointEnumerationItemDto {
		public GatewayEndpointEnumerationItemDto() {
		}
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "endpointUrl")]
		public string EndpointUrl { get; set; }
	}
	[DataContract]
	public sealed class GatewayEndpointsEnumerationResponseDto {
		public GatewayEndpointsEnumerationResponseDto() {
		}
		/// <summary>
		/// This property has no initializer, so it stays null until it is set.
		/// </summary>
		[DataMember(Name = "values")]
		public GatewayEndpointEnumerationItemDto[] Values { get; set; }
	}
}
