using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Result of a server-side file-system access probe for a given target path.
    /// </summary>
    [ProtoContract]
    public class FileSystemAccessAuditResultDto
    {
        /// <summary>
        /// The path that was probed.
        /// </summary>
        [ProtoMember(1)]
        public string Target { get; set; }

        /// <summary>
        /// Tri-state: true = read access, false = no read access, null = indeterminate.
        /// </summary>
        [ProtoMember(2)]
        public bool? CanRead { get; set; }

        /// <summary>
        /// Tri-state like CanRead: null means the write check was indeterminate.
        /// </summary>
        [ProtoMember(3)]
        public bool? CanWrite { get; set; }

        /// <summary>
        /// Tri-state: null means the delete check was indeterminate.
        /// </summary>
        [ProtoMember(4)]
        public bool? CanDelete { get; set; }

        /// <summary>
        /// Names of broad groups that hold permissions on this path.
        /// </summary>
        [ProtoMember(5)]
        public string[] PermissiveGroupNames { get; set; } = Array.Empty<string>();
    }
}
