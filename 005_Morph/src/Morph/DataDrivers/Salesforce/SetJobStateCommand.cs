using Newtonsoft.Json;

namespace Morph.DataDrivers.Salesforce;

/// <summary>
/// Only the state is serialized, under the JSON name "state".
/// </summary>
public class SetJobStateCommand {
    
    /// <summary>
    /// The requested state of the job
    /// </summary>
    [JsonProperty("state")]
    public JobState State { get; set; }

}
