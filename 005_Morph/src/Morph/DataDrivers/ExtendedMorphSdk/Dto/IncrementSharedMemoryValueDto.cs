/*
 * Request contract for adding a decimal amount to a shared memory value named by a string key.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IncrementSharedMemoryValueDto {
		public IncrementSharedMemoryValueDto() {
		}
		[DataMember(Name = "key")]
		public string Key { get; set; }
		[DataMember(Name = "value")]
		public decimal Value { get; set; }
		/// <summary>
		/// This is a plain string, and this type defines no allowed values for it.
		/// </summary>
		[DataMember(Name = "missingKeyBehavior")]
		public string MissingKeyBehavior { get; set; }
	}
}
