using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public class WebTaskProjectDto
{
    /// <summary>
    /// MaxLength counts characters of the path string.
    /// </summary>
    [MaxLength(1000)]
    [JsonProperty("projectPath")]
    public string ProjectPath { get; set; }
		
    [JsonProperty("projectLastEdited")]
    public DateTime? ProjectLastEdited { get; set; }
    
    /// <summary>
    /// Cryptographic hash which must cover all relevant web task properties that were edited in the studio so that
    /// it can be validated before running in production.
    /// </summary>
    [JsonProperty("signature")]
    public string Signature { get; set; }
}
