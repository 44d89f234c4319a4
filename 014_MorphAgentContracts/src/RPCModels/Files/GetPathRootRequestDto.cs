/*
 * Request for a path root; the path travels in the Selected property, field 1.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetPathRootRequestDto
    {
        [ProtoMember(1)]
        public string Selected
        {
            get;
            set;
        }
    }
}
