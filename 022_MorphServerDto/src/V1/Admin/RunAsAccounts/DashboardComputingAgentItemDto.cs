/*
 * Describes a computing agent for the admin dashboard as JSON. Each item has an instance id, a
 * name and a status. The status holds a polymorphic data object, one nested subclass per agent
 * state. Each subclass fixes its own Type string. The status writes that string as "type" next to
 * the "data" payload, so clients can tell which shape "data" has.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Admin.RunAsAccounts;

public class DashboadComputingAgentProcessInfoDto
{
    [JsonProperty("pid")]
    public int Pid { get; set; }

    [JsonProperty("ram")]
    public long Ram { get; set; }

    [JsonProperty("cpu")]
    public float Cpu { get; set; }
}

public sealed class DashboardComputingAgentItemDto
{
    [JsonProperty("agentInstanceId")]
    public Guid AgentInstanceId { get; set; }

    /// <summary>
    /// Human readable name to distinguish between agents.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("status")]
    public DashboardComputingAgentStatusDto Status { get; set; }
}

public abstract class DashboardComputingAgentStatusDataDto
{
    /// <summary>
    /// Type is kept out of the data payload and sent once, at status level, through
    /// DashboardComputingAgentStatusDto.Type.
    /// </summary>
    [JsonIgnore]
    public abstract string Type { get; }

    public class Preparing : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "preparing";
    }

    public class Starting : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "starting";

        [JsonProperty("processInfo")]
        public DashboadComputingAgentProcessInfoDto ProcessInfo { get; set; } = new DashboadComputingAgentProcessInfoDto();
    }

    public class Idle : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "idle";

        [JsonProperty("processInfo")]
        public DashboadComputingAgentProcessInfoDto ProcessInfo { get; set; } = new DashboadComputingAgentProcessInfoDto();
    }

    public class InUse : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "inuse";

        /// <summary>
        /// Only the InUse state carries a job count.
        /// </summary>
        [JsonProperty("jobsCount")]
        public int JobsCount { get; set; }

        [JsonProperty("processInfo")]
        public DashboadComputingAgentProcessInfoDto ProcessInfo { get; set; } = new DashboadComputingAgentProcessInfoDto();
    }

    public class Error : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "error";

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    public class Stopped : DashboardComputingAgentStatusDataDto
    {
        public override string Type => "stopped";
    }
}

public sealed class DashboardComputingAgentStatusDto
{
    /// <summary>
    /// This value is read from Data, so Data must be set before serializing; with Data null,
    /// reading Type throws NullReferenceException.
    /// </summary>
    [JsonProperty("type")]
    public string Type => Data.Type;

    [JsonProperty("data")]
    public DashboardComputingAgentStatusDataDto Data { get; set; }
}
