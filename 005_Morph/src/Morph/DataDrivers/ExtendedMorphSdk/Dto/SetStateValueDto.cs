/*
 * Targets one item by Guid with a string state value; unlike SetMetricValueDto, the value is text,
 * not a decimal.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class SetStateValueDto
    {
        [DataMember(Name = "itemId")]
        public Guid ItemId { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
