/*
 * Request to page through records under a repository token, filtered by a key used as a prefix,
 * with Offset and Limit as ints.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.MutableState
{
    [ProtoContract]
    public sealed class ListRecordsRequestDto
    {
        [ProtoMember(1)]
        public RepositoryTokenDto RepositoryToken
        {
            get;
            set;
        }

        [ProtoMember(2)]
        public MutableStateKeyDto Prefix
        {
            get;
            set;
        }

        [ProtoMember(3)]
        public int Offset
        {
            get;
            set;
        }

        /// <summary>
        /// Zero values for Offset and Limit are not written on the wire and read back as zero.
        /// </summary>
        [ProtoMember(4)]
        public int Limit
        {
            get;
            set;
        }
    }
}
