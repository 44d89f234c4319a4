/*
 * Asks for the subdirectories under Path. IncludeHidden in field 2 adds hidden ones, and it reads
 * as false when absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetDirectoriesRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public bool IncludeHidden
        {
            get;
            set;
        }
    }
}
