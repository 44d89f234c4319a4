using System.Collections.Frozen;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Azure AD tenants constants
    /// </summary>
    public static class AzureAdConstants
    {
        /// <summary>
        /// Default client application id.
        /// Registered in Morph's tenant.
        /// </summary>
        public const string DefaultClientId = "<default-client-id>";

        /// <summary>
        /// Default value for unspecified tenant
        /// </summary>
        public const string DefaultTenant = "common";

        /// <summary>
        /// App id used by Azure Bot Service to identify Morph App authentication. Contains access to Microsoft Teams services.
        /// </summary>
        /// <remarks>
        /// Bot MiddleWare has the same value. The same one may be used for REST API and proactive messages for bot, src:Pipe/Pipe.Teams.Bot/Middleware/SetAadClientOptions.cs:16
        /// </remarks>
        public const string DefaultTeamsBotClientId = "<teams-bot-client-id>";

        /// <summary>
        /// Secret for Teams bot, newer.
        /// </summary>
        /// <remarks>
        /// It is not a secret at all since the default Bot is open anyway. The respective application is in pending deletion after September 13, 2024
        /// src:https://learn.microsoft.com/en-us/entra/identity-platform/howto-create-service-principal-portal#configure-the-client-secret
        /// </remarks>
        public const string DefaultTeamsBotClientSecret = "<teams-bot-client-secret>";

        /// <summary>
        /// Secret for Teams bot, older.
        /// </summary>
        /// <remarks>
        /// It is not a secret at all since the default Bot is open anyway
        /// </remarks>
        public const string DefaultTeamsBotClientSecretOld = "<teams-bot-client-secret-old>";

        /// <remarks>
        /// App id used by Azure Dataverse services.
        /// src:https://learn.microsoft.com/en-us/power-query/connectors/web/web-connectors-and-azure-ad-based-authentication
        /// </remarks>
        public const string DefaultMicrosoftDataverseClientId = "<dataverse-client-id>";

        /// <summary>
        /// App id used by Microsoft 365 common services.
        /// </summary>
        /// <remarks>
        /// Default in-REST API app id used for
        /// <list type="bullet">
        /// <item>OneDrive</item>
        /// <item>SharePoint</item>
        /// <item>Microsoft Graph</item>
        /// <item>prototype ExchangeNextGen DataConnector</item>
        /// </list>
        /// </remarks>
        public const string DefaultMicrosoftODataClientId = "<odata-client-id>";

        /// <remarks>
        /// Exchange client in REST API app id used for
        /// <list type="bullet">
        /// <item> ExchangeNextGen DataConnector</item>
        /// </list>
        /// </remarks>
        public const string DefaultExchangeClientId = "<exchange-client-id>";

        public static class Scopes
        {
            public static class ExchangeOnline
            {
                /// <summary>
                /// Exchange Online scopes are bare names, unlike the URL-prefixed groups below.
                /// This value equals Graph.UserRead.
                /// </summary>
                public const string UserRead = "User.Read";

                public const string OfflineAccess = "offline_access";

                public const string MailReadWrite = "Mail.ReadWrite";
                public const string MailSend = "Mail.Send";

                public const string MailReadWriteShared = "Mail.ReadWrite.Shared";
                public const string MailSendShared = "Mail.Send.Shared";

                /// <summary>
                /// Matching ignores case under the invariant culture, so "mail.send" matches
                /// MailSend.
                /// </summary>
                public static bool HasScope(string[] scopeList, string scopeToken)
                {
                    // The null check avoids an ArgumentNullException from Enumerable.Contains. A
                    // null or empty list means no scope is granted.
                    if (scopeList == null || scopeList.Length == 0)
                    {
                        return false;
                    }

                    return scopeList.Contains(scopeToken, StringComparer.InvariantCultureIgnoreCase);
                }
            }

            /// <summary>
            /// Graph scopes are inherently defined with a URL
            /// </summary>
            /// <remarks>
            /// They are all limited to graph.microsoft.com
            /// </remarks>
            public static class Graph
            {
                /// <summary>
                /// Bare names; AsUrl builds the full Graph form where a URL is needed.
                /// </summary>
                public const string UserRead = "User.Read";
                public const string UserReadAll = "User.Read.All";
                public const string GroupReadAll = "Group.Read.All";
                public const string ApplicationReadAll = "Application.Read.All";

                public static class AsUrl
                {
                    public static readonly string Default = "https://graph.microsoft.com/.default";

                    /// <summary>
                    /// Concatenation yields the Graph host prefix followed by "User.Read". This
                    /// must stay equal to Teams.UserRead.
                    /// </summary>
                    public static readonly string UserRead = "https://graph.microsoft.com/" +
                        Scopes.Graph.UserRead;
                }
            }

            /// <summary>
            /// Sharepoint Domain Federation (DF) scopes for scoping down tenant-based permissions to specific domains.
            /// </summary>
            /// <remarks>
            /// This looks ugly, but to scope down a specific site, we need to have something like https://contoso.sharepoint-df.com/AllSites.FullControl
            /// </remarks>
            public static class SharePoint
            {
                /// <summary>
                /// CalculatePerSiteScopes treats the scheme and host of this text as the placeholder it replaces.
                /// </summary>
                public const string ClientCredFlowDefault = "https://microsoft.sharepoint-df.com/.default";
                public const string AllSitesFullControl = "https://microsoft.sharepoint-df.com/AllSites.FullControl";
                public const string AllSitesRead = "https://microsoft.sharepoint-df.com/AllSites.Read";
                public const string AllSitesWrite = "https://microsoft.sharepoint-df.com/AllSites.Write";
                public const string MyFilesWrite = "https://microsoft.sharepoint-df.com/MyFiles.Write";
                public const string MyFilesRead = "https://microsoft.sharepoint-df.com/MyFiles.Read";

                /// <summary>
                /// Every occurrence of the scheme and host of ClientCredFlowDefault in scopeStub is replaced
                /// by the site root. A stub without that text is returned unchanged.
                /// </summary>
                public static string CalculatePerSiteScopes(string siteUrl, string scopeStub)
                {
                    try
                    {
                        // The root keeps scheme, user info, host and a non-default port, and drops
                        // path, query and fragment.
                        string root = new Uri(siteUrl).GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port, UriFormat.Unescaped);
                        return scopeStub.Replace(new Uri(ClientCredFlowDefault).GetLeftPart(UriPartial.Authority), root);
                    }
                    catch (Exception ex)
                    {
                        // A null, relative or malformed siteUrl, or a null scopeStub, surfaces as
                        // ArgumentException with the original exception as InnerException.
                        throw new ArgumentException("URL related", ex);
                    }
                }

                public static bool HasScope(string siteUrl, string[] scopeList, string scopeToken)
                {
                    // Returning early here means an invalid siteUrl does not throw when the list
                    // is null or empty.
                    if (scopeList == null || scopeList.Length == 0)
                    {
                        return false;
                    }

                    // The per-site scope is recomputed on every call and compared
                    // case-insensitively.
                    return scopeList.Contains(CalculatePerSiteScopes(siteUrl, scopeToken), StringComparer.InvariantCultureIgnoreCase);
                }
            }

            /// <remarks>
            /// Exchange Web Services (EWS) scopes - do not work with magic Microsoft Morph app ID. Consents only deal with Graph API currently available. EWS is floating around in the documentation, but it is not certain if it is broken or it will support newer
            /// protocols </remarks>
            public static class Ews
            {
                public const string AccessAsUserAll = "https://outlook.office.com/EWS.AccessAsUser.All";
            }

            public static class OneDrive
            {
                /// <summary>
                /// Same text as Teams.Offline.
                /// </summary>
                public const string Offline = "https://graph.microsoft.com/offline_access";
                public const string FilesRead = "https://graph.microsoft.com/Files.Read";
                public const string FilesReadWrite = "https://graph.microsoft.com/Files.ReadWrite";
                public const string FilesReadWriteAll = "https://graph.microsoft.com/Files.ReadWrite.All";
            }

            public static class PowerBi
            {
                public const string ClientCredFlowDefault = "https://analysis.windows.net/powerbi/api/.default";
                public const string DatasetReadWriteAll = "https://analysis.windows.net/powerbi/api/Dataset.ReadWrite.All";
                public const string WorkspaceReadAll = "https://analysis.windows.net/powerbi/api/Workspace.Read.All";
                public const string DataflowReadWriteAll = "https://analysis.windows.net/powerbi/api/Dataflow.ReadWrite.All";
                public const string ReportReadAll = "https://analysis.windows.net/powerbi/api/Report.Read.All";
                public const string DashboardReadAll = "https://analysis.windows.net/powerbi/api/Dashboard.Read.All";
            }

            public static class Storage
            {
                public const string Impersonate = "https://storage.azure.com/user_impersonation";
            }

            public static class Teams
            {
                /// <remarks>
                /// See: https://learn.microsoft.com/en-us/graph/permissions-reference#sites-permissions
                /// </remarks>
                public const string Offline = "https://graph.microsoft.com/offline_access";
                public const string UserRead = "https://graph.microsoft.com/User.Read";
                public const string TeamReadBasicAll = "https://graph.microsoft.com/Team.ReadBasic.All";
                public const string ChannelReadBasicAll = "https://graph.microsoft.com/Channel.ReadBasic.All";
                public const string ChatReadBasic = "https://graph.microsoft.com/Chat.ReadBasic";

                public const string ChannelMessageSend = "https://graph.microsoft.com/ChannelMessage.Send";

                public const string ChatMessageSend = "https://graph.microsoft.com/ChatMessage.Send";
            }

            public static class TeamsBot
            {
                public const string Default = "https://api.botframework.com/.default";

                /// <summary>
                /// These alias the Teams constants so both groups always hold identical values.
                /// </summary>
                public const string Offline = Teams.Offline;
                public const string TeamReadBasicAll = Teams.TeamReadBasicAll;
                public const string ChannelReadBasicAll = Teams.ChannelReadBasicAll;
            }
        }

        public static class AppIds
        {
            public const string SharePoint = "<sharepoint-app-id>";
        }
    }
}
