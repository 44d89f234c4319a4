/*
 * Request to map a relative path against a base path, both strings, sent as protobuf fields 1 and
 * 2 in that order.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class MapFilePathRequestDto
    {
        [ProtoMember(1)]
        public string BasePath
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string RelativePath
        {
            get;
            set;
        }
    }
}
