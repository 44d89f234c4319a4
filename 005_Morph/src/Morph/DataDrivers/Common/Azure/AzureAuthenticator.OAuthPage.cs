namespace Morph.DataDrivers.Common.Azure
{
    public partial class AzureAuthenticator
    {
        /// <summary>
        /// Redirect URI of the Microsoft sign-in page for native (public) client applications.
        /// </summary>
        public const string MicrosoftOAuthPage = "https://login.microsoftonline.com/common/oauth2/nativeclient";
    }
}
