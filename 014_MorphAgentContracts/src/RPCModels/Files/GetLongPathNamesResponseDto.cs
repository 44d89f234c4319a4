/*
 * Reply with long path names; the array starts empty, so an absent field 1 deserializes as empty
 * rather than null.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetLongPathNamesResponseDto
    {
        [ProtoMember(1)]
        public string[] PathNames
        {
            get;
            set;
        } = Array.Empty<string>();
    }
}
