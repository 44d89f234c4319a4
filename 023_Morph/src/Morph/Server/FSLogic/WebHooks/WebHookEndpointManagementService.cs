/*
 * Exposes webhook endpoint management as Task-returning calls. Each async method packs its
 * arguments and the service instance itself into an operation object from
 * ComparisonHelpers.WebHookEndpointOperations. It then hands that object to Ply's
 * TplPrimitives.runAsTask, which runs it and yields the Task. Because the operation objects
 * receive this instance, the internal fields below are reachable from them. Mutating calls yield a
 * GatewayOperationResult, and _Extract turns a ValidationException into one of that result's error
 * cases.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Helpers;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.WebHook.ApiModels;
    using Morph.WebHook.ApiModels.Exceptions;
    using Ply;
    using App.Connectors;

    [Serializable]
    public class WebHookEndpointManagementService : IWebHookEndpointManagementService
    {
        /// <summary>
        /// These fields are internal rather than private, so code in this assembly, such as the
        /// operation objects that get this instance, can read them; none is assigned in this class.
        /// </summary>
        internal IWebHookTaskBoundService webHookTaskBoundService;
        internal ISpaceTasksService spaceTasksService;
        internal ISpacesService spaceService;
        internal IEventBusPipe<WebHookEndpointManagementService> pipe;
        internal ICryptoSecretGenerator cryptoSecretGenerator;
        internal IWebHookApiClientFactory apiClientFactory;
        internal int secretLength;


        /// <summary>
        /// Returns silently for Regular and RegularPerm. Any other value, including one outside the
        /// enum's named members, throws a plain Exception, so this works as a guard with nothing to
        /// inspect on success.
        /// </summary>
        public void EnsureRegularWebHook(WebHookType webHookType)
        {
            switch (webHookType)
            {
                case WebHookType.Regular:
                case WebHookType.RegularPerm:
                    return;
            }
            throw new Exception("Operation allowed only for regular webhooks");
        }

        public Task<ListEndpointsResponse> ListWebHookEndpointsAsync(CancellationToken cancellationToken)
        {
            // Every public call follows this shape: build one operation object and let runAsTask
            // execute it, so the real work lives in the operation type, not in these wrappers.
            return TplPrimitives.runAsTask<ListEndpointsResponse>(new ComparisonHelpers.WebHookEndpointOperations.ListEndpointsOperation(this, cancellationToken));
        }
        internal Task<TenantQuota> _GetTenantQuotaUsageAsync(CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<TenantQuota>(new ComparisonHelpers.WebHookEndpointOperations.GetTenantQuotaOperation(this, cancellationToken));
        }

        /// <summary>
        /// The task yields an F# option whose None case is a null reference in C#, so test it
        /// before reading Value.
        /// </summary>
        public Task<FSharpOption<WebHookEndpoint>> TryGetWebHookEndpointByIdAsync(string id, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<FSharpOption<WebHookEndpoint>>(new ComparisonHelpers.WebHookEndpointOperations.ValidateWebHookIdStep(this, id, cancellationToken));
        }

        public Task<GatewayOperationResult<CreateEndpointResponse>> CreateEndpointAsync(InitiatorContext initiatorContext, CreateEndpointRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<CreateEndpointResponse>>(new ComparisonHelpers.WebHookEndpointOperations.CreateEndpointOperation(this, initiatorContext, r, cancellationToken));
        }

        public Task<GatewayOperationResult<WebHookEndpoint>> ClearEndpointQueueAsync(InitiatorContext initiatorContext, ClearEndpointRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<WebHookEndpoint>>(new ComparisonHelpers.WebHookEndpointOperations.ClearEndpointOperation(this, initiatorContext, r, cancellationToken));
        }

        public Task<GatewayOperationResult<ChangeEndpointSecretResponse>> ChangeEndpointSecretAsync(InitiatorContext initiatorContext, ChangeEndpointSecretRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<ChangeEndpointSecretResponse>>(new ComparisonHelpers.WebHookEndpointOperations.ChangeSecretOperation(this, initiatorContext, r, cancellationToken));
        }

        public Task<GatewayOperationResult<WebHookEndpoint>> RenameEndpointAsync(InitiatorContext initiatorContext, RenameEndpointRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<WebHookEndpoint>>(new ComparisonHelpers.WebHookEndpointOperations.RenameEndpointOperation(this, initiatorContext, r, cancellationToken));
        }

        public Task<GatewayOperationResult<WebHookEndpoint>> ChangeEndpointTaskBoundAsync(InitiatorContext initiatorContext, ChangeEndpointTaskBoundRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<WebHookEndpoint>>(new ComparisonHelpers.WebHookEndpointOperations.ChangeTaskBoundOperation(this, initiatorContext, r, cancellationToken));
        }
        public Task<GatewayOperationResult<WebHookEndpoint>> ChangeEndpointAuthenticationAsync(InitiatorContext initiatorContext, ChangeAuthenticationRequest r, CancellationToken cancellationToken)
        {
            return TplPrimitives.runAsTask<GatewayOperationResult<WebHookEndpoint>>(new ComparisonHelpers.WebHookEndpointOperations.ChangeAuthenticationOperation(this, r, cancellationToken));
        }
        /// <summary>
        /// Used to turn a ValidationException into a failed GatewayOperationResult of any result
        /// type.
        /// </summary>
        internal GatewayOperationResult<TResult> _Extract<TResult>(ValidationException ex)
        {
            // Each ModelState entry, a field key paired with its error DTO, is mapped by the
            // shared converter into a ValidationError and collected into an array.
            var a2 = ArrayModule.OfSeq<ValidationError>(SeqModule.Map<KeyValuePair<string, ValidationErrorDto>, ValidationError>(ComparisonHelpers.WebHookEndpointOperations.ValidationErrorConverter.Instance, ex.ModelState));
            // Only an empty error list together with a non-blank message becomes a GenericError
            // wrapping the whole exception. For example, no ModelState entries plus a message
            // gives GenericError. Every other case, including no entries and a blank message,
            // yields ValidationError with the possibly empty array.
            if (a2 != null && a2.Length == 0 && !string.IsNullOrWhiteSpace(ex.Message))
            {
                return GatewayOperationResult<TResult>.NewGenericError(ex);
            }
            var r2 = GatewayOperationResult<TResult>.NewValidationError(a2);
            return r2;
        }
    }
}
