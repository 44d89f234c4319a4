/*
 * Request contract that sends a single project path string under the key "projectRelativePath".
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public sealed class GetCatalogProjectInfoRequestDto {
		public GetCatalogProjectInfoRequestDto() {}
		[DataMember(Name = "projectRelativePath")]
		public string ProjectRelativePath { get; set; }
	}
}
