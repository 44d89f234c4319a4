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

/// <summary>
/// One row of the DAX query EVALUATE (INFO.COLUMNS()) (DaxQuery.EvaluateInfoColumns): a column of a
/// semantic model table. A column has an explicit name, or else the name the engine inferred; its data
/// types are the model's numeric data type codes.
/// </summary>
public sealed class SemanticModelColumnInfoDto
{
    [JsonProperty("[ID]")]
    public long Id { get; set; }

    [JsonProperty("[TableID]")]
    public long TableId { get; set; }

    [JsonProperty("[ExplicitName]")]
    public string ExplicitName { get; set; }

    [JsonProperty("[InferredName]")]
    public string InferredName { get; set; }

    [JsonProperty("[ExplicitDataType]")]
    public int ExplicitDataType { get; set; }

    [JsonProperty("[InferredDataType]")]
    public int InferredDataType { get; set; }

    [JsonProperty("[IsHidden]")]
    public bool IsHidden { get; set; }
}
