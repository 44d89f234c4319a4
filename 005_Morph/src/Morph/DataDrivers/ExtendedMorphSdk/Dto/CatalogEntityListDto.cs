/*
 * Wraps a batch of catalog entities with a total count and a flag saying whether more items exist;
 * a new instance starts with an empty Items array.
 */
using System;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public sealed class CatalogEntityListDto
{
    [DataMember(Name = "items")]
    public CatalogEntityDto[] Items { get; set; } = Array.Empty<CatalogEntityDto>();

    [DataMember(Name = "totalItemsCount")]
    public int TotalItemsCount { get; set; }

    [DataMember(Name = "hasMore")]
    public bool HasMore { get; set; }
}
