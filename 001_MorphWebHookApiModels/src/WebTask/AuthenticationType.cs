namespace Morph.WebHook.ApiModels.WebTask
{
    public enum AuthenticationType
    {
        None = 0,
        /// <summary>
        /// This type of authentication is always assumed to be enabled, and is the only authentication method
        /// when user accesses a WebTask as a guest or when Web Space is public  
        /// </summary>
        Microsoft = 1,
        /// <summary>
        /// Extra sign-in options next to Microsoft.
        /// </summary>
        EMail = 2,
        PresumedUser = 3,
        Google = 4
    }
}
