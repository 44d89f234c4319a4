/*
 * Rootedness reply; IsRooted reads as false when field 1 is absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class IsPathRootedResponseDto
    {
        [ProtoMember(1)]
        public bool IsRooted
        {
            get;
            set;
        }
    }
}
