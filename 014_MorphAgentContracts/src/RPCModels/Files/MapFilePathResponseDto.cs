/*
 * Reply holding the mapped path string in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class MapFilePathResponseDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }
    }
}
