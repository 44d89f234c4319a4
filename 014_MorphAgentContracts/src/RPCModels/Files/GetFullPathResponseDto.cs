/*
 * Reply holding the resolved full path string in protobuf field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetFullPathResponseDto
    {
        [ProtoMember(1)]
        public string FullPath
        {
            get;
            set;
        }
    }
}
