/*
 * File listing reply; Files defaults to an empty array, so an empty result deserializes as empty
 * rather than null.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetFilesResponseDto
    {
        [ProtoMember(1)]
        public string[] Files
        {
            get;
            set;
        } = Array.Empty<string>();
    }
}
