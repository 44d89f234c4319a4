using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// The server-wide permissions of one user account, stored as XML in the identities database.
    /// </summary>
    [Serializable]
    public sealed class UserPermissionConfiguration : IEquatable<UserPermissionConfiguration>, IStructuralEquatable
    {
        /// <summary>Format version, set by App.Connectors.UserPermissionDefaults.</summary>
        internal static int version;

        /// <summary>How far App.Connectors.UserPermissionDefaults has set the defaults (2 = done).</summary>
        internal static int initStage;

        /// <summary>The configuration used when the stored XML can't be read: no server-wide permissions.</summary>
        internal static UserPermissionConfiguration failSafeValue;

        static UserPermissionConfiguration()
        {
            // Runs the defaults' initialisation, which sets the fields above.
            _ = App.Connectors.UserPermissionDefaults.ConfigurationRevision;
        }

        internal readonly ServerWideUserPermission[] serverWidePermissions;

        public UserPermissionConfiguration(ServerWideUserPermission[] serverWidePermissions)
        {
            this.serverWidePermissions = serverWidePermissions ?? Array.Empty<ServerWideUserPermission>();
        }

        public ServerWideUserPermission[] ServerWidePermissions => this.serverWidePermissions;

        /// <summary>True when the user may administer the whole server through the web console.</summary>
        public bool ServerAdminViaWeb => this.serverWidePermissions.Contains(ServerWideUserPermission.ServerAdminViaWeb);

        /// <summary>A configuration with no server-wide permissions.</summary>
        public static UserPermissionConfiguration Empty() => new UserPermissionConfiguration(Array.Empty<ServerWideUserPermission>());

        /// <summary>
        /// Reads the stored XML: every element whose text names a server-wide permission grants it.
        /// An empty value gives <see cref="Empty"/>; XML that can't be parsed gives the fail-safe value.
        /// </summary>
        public static UserPermissionConfiguration FromStringSafe(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return Empty();
            }

            try
            {
                var root = XElement.Parse(xml);
                var permissions = root.DescendantsAndSelf()
                    .Where(x => !x.HasElements)
                    .Select(x => App.Connectors.UserPermissionDefaults.AdminViaWebMatcher.Instance.Invoke(x.Value.Trim()))
                    .Where(x => x != null)
                    .Select(x => x.Value)
                    .Distinct()
                    .ToArray();
                return new UserPermissionConfiguration(permissions);
            }
            catch (XmlException)
            {
                return failSafeValue ?? Empty();
            }
        }

        /// <summary>
        /// The XML that <see cref="FromStringSafe"/> reads back: one element per server-wide
        /// permission, holding the name the reader matches (None is not written).
        /// </summary>
        public string ToDbString() =>
            new XElement("Permissions", new XAttribute("Version", version),
                this.serverWidePermissions.Where(x => x == ServerWideUserPermission.ServerAdminViaWeb)
                    .Select(_ => new XElement("Permission", "AdminViaWeb")))
                .ToString(SaveOptions.DisableFormatting);

        public bool Equals(UserPermissionConfiguration other) =>
            other is not null && this.serverWidePermissions.SequenceEqual(other.serverWidePermissions);

        public override bool Equals(object obj) => this.Equals(obj as UserPermissionConfiguration);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as UserPermissionConfiguration);

        public override int GetHashCode() => this.serverWidePermissions.Aggregate(17, (h, p) => h * 31 + (int)p);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();
    }
}
