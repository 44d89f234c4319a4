/*
 * Subdirectory list reply; the array starts empty, so an absent field 1 yields an empty array
 * rather than null.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetDirectoriesResponseDto
    {
        [ProtoMember(1)]
        public string[] Directories
        {
            get;
            set;
        } = Array.Empty<string>();
    }
}
