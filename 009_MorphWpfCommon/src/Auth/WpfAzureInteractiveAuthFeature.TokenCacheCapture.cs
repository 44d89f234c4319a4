namespace Morph.Wpf.Common.Auth
{
    using Microsoft.Identity.Client;
    using System;

    public partial class WpfAzureInteractiveAuthFeature
    {
        private sealed partial class TokenCacheCapture
        {
            /// <summary>
            /// Keeps the token cache, as the Base64 text of its MSAL v3 form (what the data connectors store as
            /// MsalString), after each access that changed it.
            /// </summary>
            public void OnAfterAccess(TokenCacheNotificationArgs args)
            {
                if (args.HasStateChanged)
                {
                    CachedData = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
                }
            }
        }
    }
}
