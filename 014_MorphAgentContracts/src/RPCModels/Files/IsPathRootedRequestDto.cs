/*
 * Asks whether the path in field 1 is rooted.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class IsPathRootedRequestDto
    {
        [ProtoMember(1)]
        public string Path
        {
            get;
            set;
        }
    }
}
