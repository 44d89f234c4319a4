using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// What the agent's account may do with a path. Each check is true, false, or null when it
    /// could not be decided; the group names are the broad groups that hold permissions on it.
    /// </summary>
    public sealed class AccessAuditResult
    {
        public string Target { get; set; }

        public bool? CanRead { get; set; }

        public bool? CanWrite { get; set; }

        public bool? CanDelete { get; set; }

        public string[] PermissiveGroupNames { get; set; } = Array.Empty<string>();
    }
}
