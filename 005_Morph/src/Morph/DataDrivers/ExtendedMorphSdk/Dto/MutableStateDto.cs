/*
 * Models stored connector state: each MutableStateDto pairs a MutableStateKeyDto with an XML
 * payload and a last-updated stamp, both kept as strings. MutableStateKeyListDto returns a batch
 * of such entries with a HasMore flag, and MutableStateSnapshotDto groups entries under one
 * connector id.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class MutableStateDto
    {
        [DataMember(Name = "key")]
        public MutableStateKeyDto Key { get; set; }

        [DataMember(Name = "xmlValue")]
        public string XmlValue { get; set; }

        [DataMember(Name = "lastUpdated")]
        public string LastUpdated { get; set; }
    }

    /// <summary>
    /// A key is the triple of connector Guid, type id and dynamic id; SetMutableStateDto reuses
    /// this same key type.
    /// </summary>
    [DataContract]
    public sealed class MutableStateKeyDto
    {
        [DataMember(Name = "connectorId")]
        public Guid ConnectorId { get; set; }
        [DataMember(Name = "typeId")]
        public string TypeId { get; set; }
        [DataMember(Name = "dynamicId")]
        public string DynamicId { get; set; }
    }

    [DataContract]
    public sealed class MutableStateKeyListDto
    {
        /// <summary>
        /// A newly constructed list holds an empty array rather than null.
        /// </summary>
        [DataMember(Name = "items")]
        public MutableStateDto[] Items { get; set; } = new MutableStateDto[0];

        [DataMember(Name = "hasMore")]
        public bool HasMore { get; set; }
    }

    [DataContract]
    public sealed class MutableStateSnapshotDto
    {
        [DataMember(Name = "connectorId")]
        public Guid ConnectorId { get; set; }

        /// <summary>
        /// Values has no initializer, so it stays null until set.
        /// </summary>
        [DataMember(Name = "values")]
        public MutableStateDto[] Values { get; set; }
    }
}
