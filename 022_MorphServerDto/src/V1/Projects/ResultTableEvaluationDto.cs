/*
 * Names a result table; TableName is omitted from the JSON when null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects;

public class ResultTableEvaluationDto
{
    [JsonProperty("tableName", NullValueHandling = NullValueHandling.Ignore)]
    public string? TableName { get; set; }
}
