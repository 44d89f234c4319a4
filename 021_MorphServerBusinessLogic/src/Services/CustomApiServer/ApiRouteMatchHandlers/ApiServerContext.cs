/*
 * Carries one custom API request through the server's pipeline: the HTTP request and response
 * adapters, the server space, the API module, the transaction details builder, the service
 * provider and the caller's claims. Most values are fixed and null-checked at construction. The
 * initiator context, the credential and the routed endpoint are filled in or replaced later
 * through setter methods, so their values depend on how far the request has progressed. The
 * computation middleware reads RoutedEndpoint and requires it to be set.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers
{
    public class ApiServerContext
    {
        public ApiServerContext(InitiatorContext initiatorContext, IAdaptedHttpRequest adaptedHttpRequest, IAdaptedHttpResponse adaptedHttpResponse,
            IServerSpace serverSpace,
            ApiServerTransactionDetailsBuilder apiServerTransactionDetailsBuilder,
            IDisposableChain disposableChain,
            IServiceProvider services,
            ApiServerModule apiServerModule,
            string urlSegment,
            ClaimsPrincipal claimsPrincipal)
        {
            this.InitiatorContext = initiatorContext?? throw new ArgumentNullException(nameof(initiatorContext));
            this.AdaptedHttpRequest = adaptedHttpRequest ?? throw new ArgumentNullException(nameof(adaptedHttpRequest));
            AdaptedHttpResponse = adaptedHttpResponse?? throw new ArgumentNullException(nameof(adaptedHttpResponse));
            this.ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
            ApiServerTransactionDetailsBuilder = apiServerTransactionDetailsBuilder ?? throw new ArgumentNullException(nameof(apiServerTransactionDetailsBuilder));
            DisposableChain = disposableChain ?? throw new ArgumentNullException(nameof(disposableChain));

            Services = services ?? throw new ArgumentNullException(nameof(services));
            ApiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
            // The URL segment is the only constructor value that may be null.
            UrlSegment = urlSegment;
            ClaimsPrincipal = claimsPrincipal ?? throw new ArgumentNullException(nameof(claimsPrincipal));
        }

        /// <summary>
        /// Required at construction, but SetInitiatorContext can replace it later and also rejects
        /// null.
        /// </summary>
        public InitiatorContext InitiatorContext { get; private set; }

        /// <summary>
        /// Can be empty
        /// </summary>
        public FSharpOption<ApiServerCredential> ApiServerCredential { get; private set; }
        public IAdaptedHttpRequest AdaptedHttpRequest { get; }
        public IAdaptedHttpResponse AdaptedHttpResponse { get; }
        public IServerSpace ServerSpace { get; }
        /// <summary>
        /// Read from the module's environment on each access rather than captured at construction.
        /// </summary>
        public ApiServerEnvironmentSettings ApiServerEnvironmentSettings => ApiServerModule.Environment.Settings;

        public ApiServerTransactionDetailsBuilder ApiServerTransactionDetailsBuilder { get; }
        public IDisposableChain DisposableChain { get; }
        public IServiceProvider Services { get; }
        public ApiServerModule ApiServerModule { get; }
        public string UrlSegment { get; }
        public ClaimsPrincipal ClaimsPrincipal { get; }
        /// <summary>
        /// Unset until SetRoutedEndpoint runs; test it with OptionExt.IsNone before reading Value.
        /// </summary>
        public FSharpOption<ApiServerRoutedEndpoint> RoutedEndpoint { get; private set; }


        public void SetInitiatorContext(InitiatorContext initiatorContext)
        {
            InitiatorContext = initiatorContext ?? throw new ArgumentNullException(nameof(initiatorContext));
        }

        public void SetApiServerCredential(FSharpOption<ApiServerCredential> apiServerCredential)
        {
            // Stores the option as given, without a null check, since an empty credential is
            // allowed.
            ApiServerCredential = apiServerCredential;
        }

        public void SetRoutedEndpoint(ApiServerRoutedEndpoint endpoint)
        {
            // Wraps the endpoint with OptionExt.SomeIfNotNull so that later readers, such as the
            // computation middleware, can test it with OptionExt.IsNone.
            RoutedEndpoint = OptionExt.SomeIfNotNull(endpoint);
        }
    }
}
