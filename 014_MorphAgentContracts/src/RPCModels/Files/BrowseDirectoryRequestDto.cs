/*
 * Request to browse the directory at DirPath. IncludeHidden in field 2 asks for hidden entries as
 * well; when false it is not written and reads back as false.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class BrowseDirectoryRequestDto
    {
        [ProtoMember(1)]
        public string DirPath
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
