/*
 * A log event property as a name and value pair, both carried as strings.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.LogEvents
{
    [ProtoContract]
    public class EventPropertyDto
    {
        [ProtoMember(1)]
        public string Name
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string Value
        {
            get;
            set;
        }
    }
}
