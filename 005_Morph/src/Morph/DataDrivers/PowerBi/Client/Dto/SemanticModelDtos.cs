using Newtonsoft.Json;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// One row of the DAX query EVALUATE (INFO.TABLES()) (DaxQuery.EvaluateInfoTables) as "Datasets - Execute
/// Queries" returns it: the query's columns come back as bracketed names.
/// </summary>
public sealed class SemanticModelTableInfoDto
{
    [JsonProperty("[ID]")]
    public long Id { get; set; }

    [JsonProperty("[Name]")]
    public string Name { get; set; }

    [JsonProperty("[IsHidden]")]
    public bool IsHidden { get; set; }
}
