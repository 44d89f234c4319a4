using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Reads the access rules of a path for the account the process runs as (its user and its
    /// groups): a deny rule outweighs the allow rules. Windows-only, as the agent registers it.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class AccessAuditService : IAccessAuditService
    {
        /// <summary>
        /// The broad groups whose permissions open a path to nearly every account.
        /// </summary>
        private static readonly WellKnownSidType[] BroadGroups =
        {
            WellKnownSidType.WorldSid,
            WellKnownSidType.AuthenticatedUserSid,
            WellKnownSidType.BuiltinUsersSid,
            WellKnownSidType.AnonymousSid
        };

        public AccessAuditResult AuditFileAccess(string fullPath, bool checkWrite)
        {
            var file = new FileInfo(fullPath);
            if (!file.Exists)
            {
                throw new FileNotFoundException($"File '{fullPath}' not found.", fullPath);
            }

            return Audit(fullPath, file.GetAccessControl(), checkWrite);
        }

        public AccessAuditResult AuditDirectoryAccess(string fullPath, bool checkWrite)
        {
            var directory = new DirectoryInfo(fullPath);
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException($"Folder '{fullPath}' not found.");
            }

            return Audit(fullPath, directory.GetAccessControl(), checkWrite);
        }

        private static AccessAuditResult Audit(string fullPath, FileSystemSecurity security, bool checkWrite)
        {
            AuthorizationRuleCollection rules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var sids = new HashSet<SecurityIdentifier>(identity.Groups?.OfType<SecurityIdentifier>() ?? Enumerable.Empty<SecurityIdentifier>());
            if (identity.User != null)
            {
                sids.Add(identity.User);
            }

            var rights = rules.OfType<FileSystemAccessRule>()
                .Where(rule => rule.IdentityReference is SecurityIdentifier sid && sids.Contains(sid))
                .ToArray();

            return new AccessAuditResult
            {
                Target = fullPath,
                CanRead = Allows(rights, FileSystemRights.Read),
                CanWrite = checkWrite ? Allows(rights, FileSystemRights.Write) : null,
                CanDelete = checkWrite ? Allows(rights, FileSystemRights.Delete) : null,
                PermissiveGroupNames = rules.OfType<FileSystemAccessRule>()
                    .Where(rule => rule.AccessControlType == AccessControlType.Allow
                                   && rule.IdentityReference is SecurityIdentifier sid
                                   && BroadGroups.Any(sid.IsWellKnown))
                    .Select(rule => GroupName((SecurityIdentifier)rule.IdentityReference))
                    .Distinct()
                    .ToArray()
            };
        }

        private static bool Allows(FileSystemAccessRule[] rules, FileSystemRights wanted)
        {
            if (rules.Any(rule => rule.AccessControlType == AccessControlType.Deny && (rule.FileSystemRights & wanted) != 0))
            {
                return false;
            }

            FileSystemRights allowed = rules
                .Where(rule => rule.AccessControlType == AccessControlType.Allow)
                .Aggregate((FileSystemRights)0, (all, rule) => all | rule.FileSystemRights);
            return (allowed & wanted) == wanted;
        }

        private static string GroupName(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch (IdentityNotMappedException)
            {
                return sid.Value;
            }
        }
    }
}
