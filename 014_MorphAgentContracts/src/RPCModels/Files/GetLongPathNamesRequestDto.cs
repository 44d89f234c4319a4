/*
 * Request carrying physical paths for a long path name lookup; the array starts empty, so a
 * request with no paths reads as empty.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class GetLongPathNamesRequestDto
    {
        [ProtoMember(1)]
        public string[] PhysicalPath
        {
            get;
            set;
        } = Array.Empty<string>();
    }
}
