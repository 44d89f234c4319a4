/*
 * Lock check reply; IsLocked reads as false when field 1 is absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class IsFileLockedResponseDto
    {
        [ProtoMember(1)]
        public bool IsLocked
        {
            get;
            set;
        }
    }
}
