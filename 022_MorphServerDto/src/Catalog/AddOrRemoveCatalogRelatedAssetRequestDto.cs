using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// The asset a catalog entry is related to, or no longer related to.
    /// </summary>
    public sealed class AddOrRemoveCatalogRelatedAssetRequestDto
    {
        [JsonProperty("relatedAssetId")]
        public Guid RelatedAssetId { get; set; }
    }
}
