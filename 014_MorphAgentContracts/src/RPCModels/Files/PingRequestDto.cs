/*
 * Ping request carrying a message string in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class PingRequestDto
    {
        [ProtoMember(1)]
        public string Message
        {
            get;
            set;
        }
    }
}
