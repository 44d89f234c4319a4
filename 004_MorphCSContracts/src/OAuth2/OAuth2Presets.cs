/*
 * Holds a static, name-keyed table of ready-made web connectors set up for OAuth2. The static
 * constructor fills it once with two entries, one for Google Drive and one for Microsoft Graph
 * (OneDrive). Each entry sets a base URL, the authorization and token endpoints, a localhost
 * redirect URI, DontUsePkce as false and its scopes. The dictionary and its connector instances
 * are shared, so every read of a key returns the same object.
 */
using System.Collections.Generic;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.OAuth2
{
    /// <summary>
    /// Defines collection of OAuth2 presets covering the most common providers.
    /// </summary>
    public static class OAuth2Presets
    {
        public static Dictionary<string, WebLocationDataConnector> Presets { get; private set; } = new Dictionary<string, WebLocationDataConnector>();
        static OAuth2Presets()
        {
            // This entry leaves the client id and client secret empty and adds an access_type
            // parameter of offline alongside its single scope.
            Presets.Add("Google Drive", new WebLocationDataConnector
            {
                BaseUrl = "https://content.googleapis.com/drive/v3/",
                AuthenticationType = WebLocationAuthenticationType.OAuth2,
                DocumentationLink = new Link() { Label = "Google Drive API", DefaultLabel = "Google Drive API", Url = "https://developers.google.com/drive/api/reference/rest/v3" },
                OAuth2Configuration = new OAuth2Configuration()
                {
                    AuthorizationUrl = "https://accounts.google.com/o/oauth2/v2/auth",
                    TokenUrl = "https://oauth2.googleapis.com/token",
                    ClientId = string.Empty,
                    ClientSecret = string.Empty,
                    DontUsePkce = false,
                    RedirectUri = "http://localhost:41900", 
                    Scopes = { "https://www.googleapis.com/auth/drive.file" },
                    Parameters = { { "access_type", "offline" } }  // meaning that renewed tokens will be issued
                }
            });
            // This entry sets no client id, client secret or documentation link, so those keep
            // whatever values the new objects start with.
            Presets.Add("Microsoft Graph (OneDrive)", new WebLocationDataConnector
            {
                BaseUrl = "https://graph.microsoft.com/v1.0/",
                AuthenticationType = WebLocationAuthenticationType.OAuth2,
                OAuth2Configuration = new OAuth2Configuration()
                {
                    AuthorizationUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
                    TokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token",
                    DontUsePkce = false,
                    RedirectUri = "http://localhost:8088",
                    Scopes = { "offline_access", "Google Drive API" }
                }
            });
        }
    }
}
