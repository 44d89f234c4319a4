using System;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using App.Connectors;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// What a kept (sign-in remembered) session stores of itself in the sessions table, as the XML
    /// of its SessionDataXml column: the client address, the token hash, the identity provider
    /// type, the timeout, the user groups (G with one GI per group id) and the sign-in scopes (S
    /// with one SI per scope). The initiator context is not stored: it is evaluated again when the
    /// session is recalled.
    /// </summary>
    [Serializable]
    public sealed class UserSessionPersistedData
    {
        /// <summary>The version of the XML written (set by the loading of the session persistence).</summary>
        internal static int version = 1;

        internal static int InitStage;

        internal IPAddress clientIp;
        internal string sessionTokenHash;
        internal UserProtoContext userProtoContext;
        internal IdPType authProviderType;
        internal UserGroupId[] userGroupIds;
        internal TimeSpan sessionTimeout;
        internal SignInScopes signInScope;

        public UserSessionPersistedData(IPAddress clientIp, string sessionTokenHash, UserProtoContext userProtoContext, IdPType authProviderType,
            UserGroupId[] userGroupIds, TimeSpan sessionTimeout, SignInScopes signInScope)
        {
            this.clientIp = clientIp;
            this.sessionTokenHash = sessionTokenHash;
            this.userProtoContext = userProtoContext;
            this.authProviderType = authProviderType;
            this.userGroupIds = userGroupIds ?? Array.Empty<UserGroupId>();
            this.sessionTimeout = sessionTimeout;
            this.signInScope = signInScope;
        }

        public IPAddress ClientIp => this.clientIp;
        public string SessionTokenHash => this.sessionTokenHash;
        public UserProtoContext UserProtoContext => this.userProtoContext;
        public IdPType AuthProviderType => this.authProviderType;
        public UserGroupId[] UserGroupIds => this.userGroupIds;
        public TimeSpan SessionTimeout => this.sessionTimeout;
        public SignInScopes SignInScope => this.signInScope;

        public string ToDbString()
        {
            var root = new XElement("SessionData",
                new XAttribute("V", version),
                new XElement("Ip", this.clientIp?.ToString() ?? string.Empty),
                new XElement("TokenHash", this.sessionTokenHash ?? string.Empty),
                new XElement("Timeout", XmlConvert.ToString(this.sessionTimeout)),
                new XElement("G", this.userGroupIds.Select(x => new XElement("GI", x._id))),
                new XElement("S", (this.signInScope?.SignInScopesPossibleValues ?? Microsoft.FSharp.Collections.SetModule.Empty<SignInScope>())
                    .Select(x => new XElement("SI", SignInScopesDeserializer.Map(x)))));
            var provider = new XElement("Provider");
            (this.authProviderType ?? IdPType.Unknown).ToXml(provider);
            root.Add(provider);
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public static UserSessionPersistedData FromDbString(string data)
        {
            var root = XElement.Parse(data);
            var ip = (string)root.Element("Ip");
            var groups = new SessionPersistence.GroupIdSequence(root, null, 0, null).ToArray();
            return new UserSessionPersistedData(
                string.IsNullOrEmpty(ip) ? null : IPAddress.Parse(ip),
                (string)root.Element("TokenHash"),
                null,
                root.Element("Provider") == null ? IdPType.Unknown : IdPType.NewFromXml(root.Element("Provider")),
                groups,
                XmlConvert.ToTimeSpan((string)root.Element("Timeout") ?? "PT0S"),
                SignInScopesDeserializer.Deserialize(root));
        }
    }
}
