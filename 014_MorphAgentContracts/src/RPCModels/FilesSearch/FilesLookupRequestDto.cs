/*
 * Search request with a base folder, a folder to search, a lookup term, a hidden flag, and paging
 * settings nested as a PagingConfigurationDto.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.FilesSearch
{
    [ProtoContract]
    public class FilesLookupRequestDto
    {
        [ProtoMember(1)]
        public string BaseFolderPath
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string LookupFolderPath
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public string LookupTerm
        {
            get;
            set;
        }

        [ProtoMember(5)]
        public bool IncludeHidden
        {
            get;
            set;
        }

        [ProtoMember(6)]
        public PagingConfigurationDto Paging
        {
            get;
            set;
        }

        /// <summary>
        /// This is field 4 even though it is declared after fields 5 and 6. It starts as an empty
        /// array, so a request listing no extensions deserializes as empty rather than null.
        /// </summary>
        [ProtoMember(4)]
        public string[] IncludedFileExtensions
        {
            get;
            set;
        } = Array.Empty<string>();
    }
}
