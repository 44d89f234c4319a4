/*
 * Describes a project by name, path and last-edit time, each serialized under a camelCase JSON
 * name and allowed to be null.
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Projects;

public sealed class ProjectDetailsInfoDto
{
    [JsonProperty("projectName")]
    public string? ProjectName { get; set; }

    [JsonProperty("projectPath")]
    public string? ProjectPath { get; set; }

    [JsonProperty("projectLastEdited")]
    public DateTime? ProjectLastEdited { get; set; }
}
