/*
 * Asks for the files in the directory at Path, filtered by Mask. IncludeHidden in field 3 adds
 * hidden files; absent strings read as null and an absent flag reads as false.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetFilesRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string Mask
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public bool IncludeHidden
        {
            get;
            set;
        }
    }
}
