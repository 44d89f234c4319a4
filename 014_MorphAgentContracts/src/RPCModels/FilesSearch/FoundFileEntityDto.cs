/*
 * One file found by a search: its name, extension, size as a long, last modified UTC time, hidden
 * flag, and an int array named Highlights.
 */
using System;

using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.FilesSearch
{
    [ProtoContract]
    public class FoundFileEntityDto
    {
        [ProtoMember(1)]
        public string FileName
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public string FileExt
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public long FileSize
        {
            get;
            set;
        }

        [ProtoMember(4)]
        public DateTime LastModifiedUtc
        {
            get;
            set;
        }

        /// <summary>
        /// IsHidden is field 6 and Highlights is field 5; the numbers, not the order here, fix the
        /// wire layout. Highlights starts empty, so a file with none reads back with an empty
        /// array.
        /// </summary>
        [ProtoMember(6)]
        public bool IsHidden
        {
            get;
            set;
        }

        [ProtoMember(5)]
        public int[] Highlights
        {
            get;
            set;
        } = Array.Empty<int>();
    }
}
