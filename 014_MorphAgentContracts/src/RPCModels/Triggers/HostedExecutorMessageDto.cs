/*
 * Protobuf union of messages about a hosted executor. The abstract base maps seven nested subtypes
 * to tags 100 to 106, and the tag alone tells the receiver which message arrived. Ready and
 * Destroyed carry nothing, Failure carries an error message, and ConfigurationChanged carries a
 * document version. Cancelling, Executing and Executed carry an execution id, and Executed adds
 * the trigger result.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
[ProtoInclude(100, typeof(Ready))]
[ProtoInclude(101, typeof(Failure))]
[ProtoInclude(102, typeof(Destroyed))]
[ProtoInclude(103, typeof(Cancelling))]
[ProtoInclude(104, typeof(ConfigurationChanged))]
[ProtoInclude(105, typeof(Executing))]
[ProtoInclude(106, typeof(Executed))]
public abstract class HostedExecutorMessageDto
{
    /// <summary>
    /// Protected, so that only the nested subtypes can be built. Each subtype keeps a public
    /// parameterless constructor, which deserialization can use.
    /// </summary>
    protected HostedExecutorMessageDto()
    {
    }

    [ProtoContract]
    public sealed class Ready : HostedExecutorMessageDto
    {
        public Ready() { }
    }

    [ProtoContract]
    public sealed class Failure : HostedExecutorMessageDto
    {
        [ProtoMember(1)]
        public string ErrorMessage { get; set; }
    }

    [ProtoContract]
    public sealed class Destroyed : HostedExecutorMessageDto
    {
        public Destroyed() { }
    }

    [ProtoContract]
    public sealed class Cancelling : HostedExecutorMessageDto
    {
        [ProtoMember(1)]
        public string ExecutionId { get; set; }
    }
    
    [ProtoContract]
    public sealed class ConfigurationChanged : HostedExecutorMessageDto
    {
        [ProtoMember(1)]
        public string DocumentVersion { get; set; }
    }

    [ProtoContract]
    public sealed class Executing : HostedExecutorMessageDto
    {
        [ProtoMember(1)]
        public string ExecutionId { get; set; }
    }

    [ProtoContract]
    public sealed class Executed : HostedExecutorMessageDto
    {
        [ProtoMember(1)]
        public string ExecutionId { get; set; }
        
        [ProtoMember(2)]
        public TriggerExecutionResultDto ExecutionResult { get; set; }
    }
}
