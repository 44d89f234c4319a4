/*
 * Protobuf union of commands to a listener host under tags 100 to 102. Register carries
 * configuration XML, a repository token and an execution id. Reconfigure carries new XML, and
 * Unregister carries no data.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Triggers;

[ProtoContract]
[ProtoInclude(100, typeof(RegisterListener))]
[ProtoInclude(101, typeof(ReconfigureListener))]
[ProtoInclude(102, typeof(UnregisterListener))]
public abstract class ListenerHostCommandDto
{
    protected ListenerHostCommandDto() { }

    [ProtoContract]
    public sealed class RegisterListener : ListenerHostCommandDto
    {
        [ProtoMember(1)]
        public string ListenerConfigurationXml { get; set; }
        
        [ProtoMember(2)]
        public RepositoryTokenDto RepositoryToken { get; set; }
        
        /// <summary>
        /// Only registration carries an execution id; reconfiguration sends XML alone.
        /// </summary>
        [ProtoMember(3)]
        public string TriggerExecutionId { get; set; }    
    }

    [ProtoContract]
    public sealed class ReconfigureListener : ListenerHostCommandDto
    {
        [ProtoMember(1)]
        public string ListenerConfigurationXml { get; set; }
    }

    [ProtoContract]
    public sealed class UnregisterListener : ListenerHostCommandDto
    {
        public UnregisterListener() { }
    }
}
