/*
 * Provides serializable F# function objects that check, convert and map web task execution DTOs
 * for a gateway web space. Each class captures its inputs in constructor-set fields, and its
 * Invoke handles one item at a time, so the objects can be handed to F# sequence or list
 * functions. The two space checkers let an item through unchanged only when its WebSpaceId equals
 * the captured space's external id, and throw otherwise. The two execution mappers then build a
 * fully qualified execution key and pass it, the API client and the DTO to
 * GatewayWebTaskExecutionModelMapper.ToModel. The validation error mapper turns an error DTO into
 * a GatewayWebTaskValidationError.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;

namespace AuthorizationStateMachines;

internal static class WebTaskSyncWorkflows
{
    /// <summary>
    /// Check used as a pipeline step: either returns its input unchanged or aborts the whole pass
    /// by throwing.
    /// </summary>
    [Serializable]
    internal sealed class WebSpaceIdMatcher : FSharpFunc<global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto, global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto>
    {
        [DebuggerNonUserCode]
        internal WebSpaceIdMatcher(GatewayWebSpaceFqn gatewayWebSpaceFqn)
        {
            this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
        }

        public override global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto Invoke(global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto item)
        {
            // The static string.Equals compares ordinally and treats two nulls as equal, so a null
            // WebSpaceId passes only when the external id is also null.
            if (!string.Equals(item.WebSpaceId, gatewayWebSpaceFqn.externalWebSpaceId))
            {
                throw new global::System.Exception("WebSpaceId not matched for WebTaskExecutions");
            }

            return item;
        }

        public GatewayWebSpaceFqn gatewayWebSpaceFqn;
    }
    /// <summary>
    /// Maps one execution DTO to the gateway model, scoping it to the captured space rather than to
    /// the DTO's own WebSpaceId.
    /// </summary>
    [Serializable]
    internal sealed class TaskExecutionToModelMapper : FSharpFunc<global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto, GatewayWebTaskExecution>
    {
        [DebuggerNonUserCode]
        internal TaskExecutionToModelMapper(GatewayWebSpaceFqn gatewayWebSpaceFqn, global::Morph.WebHook.Client.IWebTaskExecutionClient apiClient)
        {
            this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
            this.apiClient = apiClient;
        }

        public override GatewayWebTaskExecution Invoke(global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto item)
        {
            // Tenant and space come from the captured space, task and execution ids from the item:
            // tenant T, space S, WebTaskId W and Id E give the key (T, S, W, E).
            var gatewayWebTaskExecutionFqn = new GatewayWebTaskExecutionFqn(gatewayWebSpaceFqn.tenantId, gatewayWebSpaceFqn.externalWebSpaceId, item.WebTaskId, item.Id);
            return GatewayWebTaskExecutionModelMapper.ToModel(gatewayWebTaskExecutionFqn, apiClient, item);
        }

        public GatewayWebSpaceFqn gatewayWebSpaceFqn;

        public global::Morph.WebHook.Client.IWebTaskExecutionClient apiClient;
    }
    /// <summary>
    /// Behaves exactly like WebSpaceIdMatcher: an item from any other space throws a plain
    /// Exception.
    /// </summary>
    [Serializable]
    internal sealed class WebSpaceIdGuard : FSharpFunc<global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto, global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto>
    {
        [DebuggerNonUserCode]
        internal WebSpaceIdGuard(GatewayWebSpaceFqn gatewayWebSpaceFqn)
        {
            this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
        }

        public override global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto Invoke(global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto item)
        {
            if (!string.Equals(item.WebSpaceId, gatewayWebSpaceFqn.externalWebSpaceId))
            {
                throw new global::System.Exception("WebSpaceId not matched for WebTaskExecutions");
            }

            return item;
        }

        public GatewayWebSpaceFqn gatewayWebSpaceFqn;
    }
    /// <summary>
    /// Builds the same key in the same way as TaskExecutionToModelMapper and hands the same client
    /// to ToModel.
    /// </summary>
    [Serializable]
    internal sealed class TaskExecutionMapperWithSpace : FSharpFunc<global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto, GatewayWebTaskExecution>
    {
        [DebuggerNonUserCode]
        internal TaskExecutionMapperWithSpace(GatewayWebSpaceFqn gatewayWebSpaceFqn, global::Morph.WebHook.Client.IWebTaskExecutionClient apiClient)
        {
            this.gatewayWebSpaceFqn = gatewayWebSpaceFqn;
            this.apiClient = apiClient;
        }

        public override GatewayWebTaskExecution Invoke(global::Morph.WebHook.ApiModels.WebTask.WebTaskExecutionDto item)
        {
            var gatewayWebTaskExecutionFqn = new GatewayWebTaskExecutionFqn(gatewayWebSpaceFqn.tenantId, gatewayWebSpaceFqn.externalWebSpaceId, item.WebTaskId, item.Id);
            return GatewayWebTaskExecutionModelMapper.ToModel(gatewayWebTaskExecutionFqn, apiClient, item);
        }

        public GatewayWebSpaceFqn gatewayWebSpaceFqn;

        public global::Morph.WebHook.Client.IWebTaskExecutionClient apiClient;
    }
    /// <summary>
    /// Has no captured state, so the shared Instance below can serve every call.
    /// </summary>
    [Serializable]
    internal sealed class ValidationErrorMapper : FSharpFunc<global::Morph.WebHook.ApiModels.ValidationErrorDto, GatewaySyncValidationErrorBase>
    {
        [DebuggerNonUserCode]
        internal ValidationErrorMapper()
        {
        }

        public override GatewaySyncValidationErrorBase Invoke(global::Morph.WebHook.ApiModels.ValidationErrorDto dto)
        {
            // Only a null Field is rejected; an empty Field reaches the constructor below.
            if (dto.Field == null)
            {
                throw new global::System.ArgumentException("mapValidationError: Field is empty string", "dto");
            }

            // ToArray copies the messages, so later changes to the DTO's collection do not reach
            // the mapped error.
            return new GatewayWebTaskValidationError(dto.ErrorsMessages.ToArray(), dto.Field);
        }

        /// <summary>
        /// Single shared instance, so callers need not allocate a new function object on each
        /// mapping.
        /// </summary>
        internal static readonly ValidationErrorMapper Instance = new ValidationErrorMapper();
    }
}
