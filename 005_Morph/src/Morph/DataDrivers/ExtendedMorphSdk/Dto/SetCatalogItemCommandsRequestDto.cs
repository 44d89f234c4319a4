/*
 * Request body wrapping catalog item commands; a new instance starts with a shared empty array,
 * not null.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class SetCatalogItemCommandsRequestDto
    {
        [DataMember(Name = "commands")]
        public CatalogItemCommandDto[] Commands { get; set; } = Array.Empty<CatalogItemCommandDto>();
    }
}
