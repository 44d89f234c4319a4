/*
 * Project part of an update payload. MaxLength(1000) limits the path, and a null path passes.
 */
using Morph.Server.Dto.Validators;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskUpdateProjectDto
{
    [MaxLength(1000)]
    [JsonProperty("projectPath")]
    public string ProjectPath { get; set; }
}
