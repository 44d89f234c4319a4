/*
 * Protobuf top-level union of trigger host commands under tags 100 to 103. PollerCommand and
 * ListenerCommand each wrap a nested poller or listener command plus the executor instance id it
 * targets. HealthCheck carries a Guid, and Shutdown carries nothing.
 */
using System;
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

/// <summary>
/// These tags and the ProtoMember numbers are the wire identity of each type and field, so changing
/// one breaks decoding of messages encoded with the other number.
/// </summary>
[ProtoContract]
[ProtoInclude(100, typeof(PollerCommand))]
[ProtoInclude(101, typeof(ListenerCommand))]
[ProtoInclude(102, typeof(HealthCheck))]
[ProtoInclude(103, typeof(Shutdown))]
public abstract class TriggerHostCommandDto
{
    protected TriggerHostCommandDto()
    {
    }

    [ProtoContract]
    public sealed class PollerCommand : TriggerHostCommandDto
    {
        [ProtoMember(1)]
        public PollerHostCommandDto Command { get; set; }
        
        [ProtoMember(2)]
        public string ExecutorInstanceId { get; set; }
    }

    [ProtoContract]
    public sealed class ListenerCommand : TriggerHostCommandDto
    {
        [ProtoMember(1)]
        public ListenerHostCommandDto Command { get; set; }
        
        [ProtoMember(2)]
        public string ExecutorInstanceId { get; set; }
    }
    
    [ProtoContract]
    public sealed class HealthCheck : TriggerHostCommandDto
    {
        [ProtoMember(1)]
        public Guid CheckId { get; set; }
    }
    
    [ProtoContract]
    public sealed class Shutdown : TriggerHostCommandDto
    {
        public Shutdown() { }
    }
}
