/*
 * Adapts an IAzureAuthenticator to the Azure SDK's TokenCredential, so blob clients can get bearer
 * tokens from it. Both overloads ignore the requested scopes and wrap whatever token the
 * authenticator returns.
 */
using System.Threading;
using Azure.Core;
using Morph.DataDrivers.Common.Azure;

namespace Morph.DataDrivers.AzureBlobStorage;

public class AzureBlobStorageMsalCredential : TokenCredential
{
    private readonly IAzureAuthenticator authenticator;

    public AzureBlobStorageMsalCredential(IAzureAuthenticator authenticator)
    {
        this.authenticator = authenticator;
    }

    public override async ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
    {
        var accessToken = await authenticator.GetAccessTokenAsync(cancellationToken);
        // The expiry is set to one hour from now whatever the token's real lifetime is. The SDK
        // uses this value to decide when to ask again.
        return new AccessToken(accessToken, DateTimeOffset.UtcNow.AddMinutes(60));
    }

    public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
    {
        // The sync path blocks the calling thread until the async authenticator call completes.
        var accessToken = authenticator.GetAccessTokenAsync(cancellationToken).GetAwaiter().GetResult();
        return new AccessToken(accessToken, DateTimeOffset.UtcNow.AddMinutes(60));
    }
}
