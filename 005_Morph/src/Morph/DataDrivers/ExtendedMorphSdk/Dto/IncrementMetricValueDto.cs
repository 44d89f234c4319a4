/*
 * Request contract that pairs an item Guid with an amount for a metric increment.
 */
using System;
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IncrementMetricValueDto {
		public IncrementMetricValueDto() {
		}
		[DataMember(Name = "itemId")]
		public Guid ItemId { get; set; }
		/// <summary>
		/// The amount is nullable, so an instance can carry no amount at all.
		/// </summary>
		[DataMember(Name = "value")]
		public Decimal? Value { get; set; }
	}
}
