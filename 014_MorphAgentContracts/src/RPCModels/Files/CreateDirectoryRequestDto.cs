/*
 * Request to create a directory at the path given in protobuf field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class CreateDirectoryRequestDto
    {
        [ProtoMember(1)]
        public string DirectoryPath
        {
            get;
            set;
        }
    }
}
