/*
 * Targets one item by Guid with a nullable decimal, so a null metric value can be sent.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class SetMetricValueDto
    {
        [DataMember(Name = "itemId")]
        public Guid ItemId { get; set; }

        [DataMember(Name = "value")]
        public decimal? Value { get; set; }
    }
}
