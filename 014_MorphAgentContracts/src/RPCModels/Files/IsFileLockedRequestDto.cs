/*
 * Asks whether the file at the path in field 1 is locked.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class IsFileLockedRequestDto
    {
        [ProtoMember(1)]
        public string FilePath
        {
            get;
            set;
        }
    }
}
