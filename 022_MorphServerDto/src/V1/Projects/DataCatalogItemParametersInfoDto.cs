/*
 * Carries a data catalog item's parameter list together with optional editor and result-table
 * details and any error strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects;

public class DataCatalogItemParametersInfoDto
{
    [JsonProperty("editorInfo", NullValueHandling = NullValueHandling.Ignore)]
    public EditorInfoDto? EditorInfo { get; set; }

    public List<MorphProjectParameterItemDto> Parameters { get; set; } = new List<MorphProjectParameterItemDto>();

    [JsonProperty("resultTable", NullValueHandling = NullValueHandling.Ignore)]
    public ResultTableEvaluationDto? ResultTable { get; set; }

    /// <summary>
    /// Errors has no initializer, so it stays null unless it is assigned or deserialized.
    /// </summary>
    [JsonProperty("errors")]
    public string[] Errors { get; set; }
}
