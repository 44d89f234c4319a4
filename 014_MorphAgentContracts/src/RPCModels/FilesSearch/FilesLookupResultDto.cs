/*
 * One page of search results grouped by folder, with HasMore in field 2 flagging that further
 * results remain.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.FilesSearch
{
    [ProtoContract]
    public class FilesLookupResultDto
    {
        [ProtoMember(2)]
        public bool HasMore
        {
            get;
            set;
        }

        [ProtoMember(1)]
        public DirectoryFilesListDto[] Values
        {
            get;
            set;
        } = Array.Empty<DirectoryFilesListDto>();
    }
}
