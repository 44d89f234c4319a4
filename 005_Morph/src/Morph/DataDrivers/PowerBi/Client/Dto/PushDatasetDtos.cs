using System.Collections.Generic;
using Morph.DataDrivers.PowerBi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.DataDrivers.PowerBi.Client.Dto;

/// <summary>
/// Data type of a push dataset column, written by the name the service uses.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum DataType
{
    Int64,
    Double,
    Bool,
    Datetime,
    String,
    Decimal
}

/// <summary>
/// Mode of a dataset created through the API.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum DefaultMode
{
    Push
}

/// <summary>
/// A column of a push dataset table.
/// </summary>
public sealed class Column
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("dataType")]
    public DataType DataType { get; set; }

    [JsonProperty("isHidden")]
    public bool IsHidden { get; set; }
}

/// <summary>
/// A table of a push dataset.
/// </summary>
public sealed class Table
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("columns")]
    public List<Column> Columns { get; set; }
}

/// <summary>
/// Body of the "Push Datasets - Datasets PostDataset" request.
/// </summary>
public sealed class PostDatasetRequestDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("defaultMode")]
    public DefaultMode DefaultMode { get; set; }

    [JsonProperty("tables")]
    public List<Table> Tables { get; set; }
}

/// <summary>
/// Response of the "PostDataset" request: the new dataset.
/// </summary>
public sealed class PostDatasetResponseDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

/// <summary>
/// Body of the "Push Datasets - Datasets PutTable" request: the new definition of one table.
/// </summary>
public sealed class PutDatasetTableRequestDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("columns")]
    public List<Column> Columns { get; set; }
}

/// <summary>
/// Response of the "Push Datasets - Datasets GetTables" request.
/// </summary>
public sealed class DatasetTablesListResponseDto
{
    [JsonProperty("value")]
    public Table[] Value { get; set; }
}

/// <summary>
/// Body of the "Datasets - Execute Queries" request: one DAX query.
/// </summary>
public sealed class PowerBiExecuteQueryRequestDto
{
    [JsonProperty("queries")]
    public List<PowerBiQueryDto> Queries { get; set; }

    public static PowerBiExecuteQueryRequestDto FromDaxQuery(DaxQuery query) =>
        new PowerBiExecuteQueryRequestDto
        {
            Queries = new List<PowerBiQueryDto> { new PowerBiQueryDto { Query = query.AsQueryString() } }
        };
}

/// <summary>
/// One query of an "Execute Queries" request.
/// </summary>
public sealed class PowerBiQueryDto
{
    [JsonProperty("query")]
    public string Query { get; set; }
}
