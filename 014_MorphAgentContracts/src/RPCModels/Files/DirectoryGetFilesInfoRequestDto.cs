/*
 * Asks for file metadata under RootFolder, filtered by SearchPatterns, with the SearchAllDirs flag
 * in field 3. SearchPatterns starts as an empty array, so a request without patterns deserializes
 * to an empty array rather than null.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Files
{
    [ProtoContract]
    public sealed class DirectoryGetFilesInfoRequestDto
    {
        [ProtoMember(1)]
        public string RootFolder
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string[] SearchPatterns
        {
            get;
            set;
        } = Array.Empty<string>();

        [ProtoMember(3)]
        public bool SearchAllDirs
        {
            get;
            set;
        }
    }
}
