using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Morph.DataDrivers.Common.Azure
{
    public partial class AzureInteractiveAuthenticator
    {
        /// <summary>The tenant name that lets a user of any organization sign in.</summary>
        public const string CommonTenant = "common";

        /// <summary>
        /// Signs the user in with the interactive prompt, starting from an empty token cache; the new
        /// cache is then in <see cref="AzureAuthenticator{TClientApp}.MsalString"/>. A cancelled prompt
        /// surfaces as OperationCanceledException.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateInteractiveAsync(CancellationToken cancellationToken)
        {
            var application = ClientApplication.Value;
            var accounts = await application.GetAccountsAsync();
            var firstAccount = accounts.FirstOrDefault();
            MsalString = string.Empty;
            try
            {
                return await application
                    .AcquireTokenInteractive(Scopes)
                    .WithAccount(firstAccount)
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync(cancellationToken);
            }
            catch (MsalException errorEx)
            {
                if (errorEx.ErrorCode == "authentication_canceled" || errorEx.ErrorCode == "User_Canceled")
                {
                    throw new OperationCanceledException();
                }
                throw new Exception($"Authentication failed with error code {errorEx.ErrorCode}:{Environment.NewLine}{errorEx.Message}");
            }
        }
    }
}
