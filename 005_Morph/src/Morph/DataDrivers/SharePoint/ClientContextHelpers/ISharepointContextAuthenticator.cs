/*
 * Declares the SharePoint authentication steps for a client context: one-time context setup,
 * per-request preparation, and invalidation of cached credentials.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers;

public interface ISharepointContextAuthenticator
{
	void PrepareContext(ClientContextWithCancellation context);
	Task PrepareRequest(WebRequestEventArgs args, CancellationToken token);
	Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken);
}
