/*
 * Request for a recursive file listing under Path, filtered by the Mask string in field 2.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetFilesRecursiveRequestDto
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
    }
}
