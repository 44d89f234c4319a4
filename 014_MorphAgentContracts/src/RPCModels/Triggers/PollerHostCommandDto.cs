/*
 * Protobuf union of commands to a poller host, with five subtypes under tags 100 to 104. Register
 * and Reconfigure carry poller configuration XML. ExecutePolling carries a repository token and an
 * execution id, while Unregister and CancelPolling carry no data.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
[ProtoInclude(100, typeof(RegisterPoller))]
[ProtoInclude(101, typeof(UnregisterPoller))]
[ProtoInclude(102, typeof(ExecutePolling))]
[ProtoInclude(103, typeof(CancelPolling))]
[ProtoInclude(104, typeof(ReconfigurePoller))]
public abstract class PollerHostCommandDto
{
    protected PollerHostCommandDto() { }

    [ProtoContract]
    public sealed class RegisterPoller : PollerHostCommandDto
    {
        [ProtoMember(1)]
        public string PollerConfigurationXml { get; set; }
    }

    [ProtoContract]
    public sealed class UnregisterPoller : PollerHostCommandDto
    {
        public UnregisterPoller() { }
    }

    /// <summary>
    /// The only poller command with a repository token and an execution id; Register and
    /// Reconfigure send XML alone.
    /// </summary>
    [ProtoContract]
    public sealed class ExecutePolling : PollerHostCommandDto
    {
        [ProtoMember(1)]
        public RepositoryTokenDto RepositoryToken { get; set; }
        
        [ProtoMember(2)]
        public string TriggerExecutionId { get; set; }
    }

    [ProtoContract]
    public sealed class CancelPolling : PollerHostCommandDto
    {
        public CancelPolling() { }
    }

    [ProtoContract]
    public sealed class ReconfigurePoller : PollerHostCommandDto
    {
        [ProtoMember(1)]
        public string PollerConfigurationXml { get; set; }
    }
}
