/*
 * Protobuf token describing a repository by space name and path, with its last update time and the
 * scope kind and user account used for resolution.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class RepositoryTokenDto
    {
        [ProtoMember(1)]
        public string SpaceName { get; set; }

        [ProtoMember(2)]
        public string RepositoryPath { get; set; }

        [ProtoMember(3)]
        public DateTime LastUpdated { get; set; }

        [ProtoMember(4)]
        public ResolutionScopeKindDto ResolutionScopeKind { get; set; }

        [ProtoMember(5)]
        public string ResolutionUserAccountId { get; set; }
    }
}
