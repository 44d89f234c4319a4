/*
 * Asks whether a directory exists, sending its path as protobuf field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryExistsRequestDto
    {
        [ProtoMember(1)]
        public string DirPath
        {
            get;
            set;
        }
    }
}
