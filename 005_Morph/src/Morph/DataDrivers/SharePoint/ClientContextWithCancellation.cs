/*
 * A SharePoint client context that ties each outgoing web request to a CancellationToken. When the
 * token fires, the request in flight is aborted, and the resulting RequestCanceled WebException
 * from ExecuteQuery or ExecuteQueryAsync becomes an OperationCanceledException. The constructor
 * picks an authenticator from the connector's auth flow and lets it prepare the context once; the
 * authenticator then prepares each request just before it is sent. The tracked request and its
 * token registration are cleared after every query. A capabilities provider built on the same
 * context probes the server and stores on the connector whether it behaves like SharePoint Online.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.SharePoint.ClientContextHelpers;

namespace Morph.DataDrivers.SharePoint
{
    public partial class ClientContextWithCancellation : ClientContext
    {
        /// <summary>
        /// Checked at the start of each request and registered to abort it, so cancelling this
        /// token stops whatever query is running.
        /// </summary>
        public readonly CancellationToken CancellationToken;

        /// <summary>
        /// Belongs to the most recent request; it is replaced on each new request and disposed when
        /// a query finishes.
        /// </summary>
        private CancellationTokenRegistration cancellationTokenRegistration;
        /// <summary>
        /// The last request sent, kept only to refuse a new request while this one still has no
        /// response.
        /// </summary>
        private HttpWebRequest httpWebRequest;
        private readonly ISharepointContextAuthenticator authenticator;
        private readonly SharePointCapabilitiesProvider capabilities;
        private bool useChunkedUpload;

        private ClientContextWithCancellation(
            SharePointDataConnector connector,
            string siteUrl,
            CancellationToken cancellationToken) : base(siteUrl)
        {
            this.useChunkedUpload = connector.UseChunkedUpload;

            // An unknown flow throws ArgumentOutOfRangeException, so no context is created without
            // an authenticator.
            authenticator = connector.AuthFlow switch
            {
                SharePointAuthFlow.WindowsCredentials => new WindowsSharepointContextAuthenticator(connector, siteUrl),

                SharePointAuthFlow.Basic => new BasicSharepointContextAuthenticator(connector, siteUrl),

                SharePointAuthFlow.MFA => new SharePointMfaAuthenticator(connector, siteUrl),

                SharePointAuthFlow.ApplicationSecret => new SharePointAppPrincipalAuthenticator(connector, siteUrl),

                _ => throw new ArgumentOutOfRangeException()
            };
            authenticator.PrepareContext(this);
            
            capabilities = new SharePointCapabilitiesProvider(connector, authenticator, this);

            CancellationToken = cancellationToken;
        }
        
        public SharePointCapabilitiesProvider Capabilities => capabilities;

        public bool UseChunkedUpload
        {
            get => useChunkedUpload;
            set => useChunkedUpload = value;
        }

        public static ClientContextWithCancellation ForConnectorAndSite(
            SharePointDataConnector connector,
            string siteUrl,
            CancellationToken cancellationToken)
        {
            return new ClientContextWithCancellation(connector, siteUrl, cancellationToken);
        }

        /// <summary>
        /// Targets the subsite URL built from the connector's SiteUrl and Subsite, instead of an
        /// explicit site URL.
        /// </summary>
        public static ClientContextWithCancellation ForConnector(
            SharePointDataConnector connector,
            CancellationToken cancellationToken)
        {
            return new ClientContextWithCancellation(
                connector,
                CommonHelpers.CreateSubsiteUrl(connector.SiteUrl, connector.Subsite),
                cancellationToken
            );
        }

        /// <summary>
        /// Runs before each HTTP request of a query, in the order: cancellation check, overlap
        /// check, abort hookup, authentication, then the base hook.
        /// </summary>
        protected override void OnExecutingWebRequest(WebRequestEventArgs args)
        {
            CancellationToken.ThrowIfCancellationRequested();
            
            if (args.WebRequestExecutor == null)
            {
                throw new Morph.CSContracts.Exceptions.SystemFailureException("WebRequestExecutor is null");
            }

            var webRequest = args.WebRequestExecutor.WebRequest;

            // HaveResponse is still false while the previous request is unanswered. The tracker is
            // cleared after each query, so this only trips when two requests overlap on one
            // context.
            if (httpWebRequest != null && !httpWebRequest.HaveResponse)
            {
                throw new Morph.CSContracts.Exceptions.SystemFailureException("Cannot execute a request when there's another one is pending");
            }
            httpWebRequest = webRequest;
            
            // Disposing the old registration keeps an earlier request's abort callback from
            // staying attached to the token.
            if (cancellationTokenRegistration != default)
            {
                cancellationTokenRegistration.Dispose();
            }
            cancellationTokenRegistration =
                CancellationToken.Register(() =>
                {
                    // Aborting makes the pending call fail with a RequestCanceled WebException,
                    // which ExecuteQuery and ExecuteQueryAsync turn into cancellation.
                    webRequest.Timeout = 100;
                    webRequest.Abort();
                });

            // The hook is synchronous, so the async PrepareRequest is run on the thread pool and
            // blocked on. Waiting with the token throws OperationCanceledException if the token
            // fires during authentication.
            Task.Run(async () =>
            {
                await authenticator.PrepareRequest(args, CancellationToken);
            }, CancellationToken).Wait(CancellationToken);
            
            base.OnExecutingWebRequest(args);
        }

        /// <summary>
        /// Clears per-query state so the next query's first request passes the pending-request
        /// check.
        /// </summary>
        private void ResetRequestTracker()
        {
            if (cancellationTokenRegistration != default)
            {
                cancellationTokenRegistration.Dispose();
                cancellationTokenRegistration = default;
            }

            httpWebRequest = null;
        }

        public override void ExecuteQuery()
        {
            try
            {
                base.ExecuteQuery();
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled)
            {
                // Throws OperationCanceledException when our token caused the abort; otherwise the
                // original WebException is rethrown unchanged.
                CancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            finally
            {
                ResetRequestTracker();
            }
        }

        public override async Task ExecuteQueryAsync()
        {
            try
            {
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    //
                    // Initial authentication requests are blocking, so they need to be explicitly run from a ThreadPool thread.
                    // Otherwise they get into a deadlock when actual execution is wrapped form the main thread.
                    //
                    await Task.Run(() => base.ExecuteQueryAsync(), this.CancellationToken);
                }
                else
                {
                    await base.ExecuteQueryAsync();
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled)
            {
                CancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            finally
            {
                ResetRequestTracker();
            }
        }

        /// <summary>
        /// Passes straight to the authenticator chosen in the constructor.
        /// </summary>
        public async Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken)
        {
            await authenticator.InvalidateCachedCredentialsAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Answers feature questions for one context, based on the authenticator type or on queries run
    /// through that context.
    /// </summary>
    public class SharePointCapabilitiesProvider
    {
        private readonly SharePointDataConnector connector;
        private readonly ISharepointContextAuthenticator authenticator;
        private readonly ClientContextWithCancellation context;

        public SharePointCapabilitiesProvider(
            SharePointDataConnector connector,
            ISharepointContextAuthenticator authenticator,
            ClientContextWithCancellation context
        )
        {
            this.connector = connector;
            this.authenticator = authenticator;
            
            this.context = context;
        }

        public bool SupportsBinaryDirect =>
            authenticator is WindowsSharepointContextAuthenticator || // NTLM should work too
            authenticator is BasicSharepointContextAuthenticator; // classic SharePoint On-Premise requires digests which must be issued as cookies 

        /// <summary>
        /// Just returns the SharePoint Online check.
        /// </summary>
        public Task<bool> GetSupportsFileByServerRelativePath()
        {
            // fallback that most probably will work
            return IsSharePointOnline();
        }

        /// <summary>
        /// The answer is stored on the connector under the key "IsSharePointOnline", so later calls
        /// return it without querying. Only a ServerException counts as "not Online". Other
        /// failures, such as cancellation or network errors, propagate and store nothing.
        /// </summary>
        public async Task<bool> IsSharePointOnline()
        {
            if (connector.TryGetTransientState(nameof(IsSharePointOnline), out var result))
            {
                return (bool)result;
            }

            try
            {
                context.Load(context.Web);
                await context.ExecuteQueryAsync();

                // Only a server that accepts a load of TenantTagPolicyEnabled reaches true;
                // otherwise the ServerException branch records false.
                context.Load(context.Web, w => w.TenantTagPolicyEnabled);
                await context.ExecuteQueryAsync();

                connector.SetTransientState(nameof(IsSharePointOnline), true);
                return true;
            }
            catch (ServerException)
            {
                connector.SetTransientState(nameof(IsSharePointOnline), false);
                return false;
            }
        }
    }
}
