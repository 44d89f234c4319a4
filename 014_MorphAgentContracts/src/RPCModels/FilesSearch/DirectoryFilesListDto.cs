/*
 * One folder in a file search result: its name, relative path, last modified UTC time, hidden
 * flag, and the FoundFileEntityDto entries found in it.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.FilesSearch
{
    [ProtoContract]
    public class DirectoryFilesListDto
    {
        [ProtoMember(1)]
        public string FolderName
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string FolderRelativePath
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public DateTime LastModifiedUtc
        {
            get;
            set;
        }

        /// <summary>
        /// IsHidden is field 5 but is declared before Files, field 4. Only the number counts on the
        /// wire, so declaration order can change but the numbers must stay.
        /// </summary>
        [ProtoMember(5)]
        public bool IsHidden
        {
            get;
            set;
        }

        [ProtoMember(4)]
        public FoundFileEntityDto[] Files
        {
            get;
            set;
        } = Array.Empty<FoundFileEntityDto>();
    }
}
