/*
 * Reply holding the path root as a string in protobuf field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetPathRootResponseDto
    {
        [ProtoMember(1)]
        public string PathRoot
        {
            get;
            set;
        }
    }
}
