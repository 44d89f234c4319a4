/*
 * Request to delete the file whose path is held in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DeleteFileRequestDto
    {
        [ProtoMember(1)]
        public string FilePath
        {
            get;
            set;
        }
    }
}
