using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// The parameters a catalog asset is evaluated with (the 005 SDK client's copy sends it; its parameters are the
    /// SDK's, which the catalog DTO builder reads).
    /// </summary>
    public sealed class CatalogEvaluateItemRequestDto
    {
        [JsonProperty("parameters")]
        public Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogEvaluateItemParameterDto[] Parameters { get; set; }
    }
}
