/*
 * Reply to a hide request; Success reads as false when field 1 is absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class HideDirectoryResponseDto
    {
        [ProtoMember(1)]
        public bool Success
        {
            get;
            set;
        }
    }
}
