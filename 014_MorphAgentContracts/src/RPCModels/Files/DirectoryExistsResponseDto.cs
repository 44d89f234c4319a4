/*
 * Answer to a directory existence check; Exists reads as false when field 1 is absent.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryExistsResponseDto
    {
        [ProtoMember(1)]
        public bool Exists
        {
            get;
            set;
        }
    }
}
