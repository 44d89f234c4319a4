/*
 * Asks whether a file exists, sending its path as field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class FileExistsRequestDto
    {
        [ProtoMember(1)]
        public string FilePath
        {
            get;
            set;
        }
    }
}
