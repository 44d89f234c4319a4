using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common.Azure
{
    /// <summary>
    /// A feature that stubs interactive authentication because it's not supported yet.
    /// </summary>
    /// <seealso cref="Morph.DataDrivers.Common.Azure.IAzureInteractiveAuthFeature" />
    public class NonInteractiveAuthFeature : IAzureInteractiveAuthFeature
    {
        /// <summary>
        /// Callers should not offer interactive sign-in with this feature, because every call
        /// fails.
        /// </summary>
        public Task<AzureAuthResultWithMsal> AuthenticateInteractiveAsync(
            string clientId,
            string tenant,
            string[] scopes,
            CancellationToken cancellationToken)
        {
            // The exception is thrown when the method is called, not placed in the returned task,
            // so it reaches the caller before any await.
            throw new NotSupportedException(@"This authentication feature or flow is not supported in this version of Morph.");
        }
    }

}
