/*
 * Request to unhide the directory at the path in field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class UnhideDirectoryRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }
    }
}
