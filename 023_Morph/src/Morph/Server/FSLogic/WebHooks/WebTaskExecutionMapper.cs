/*
 * Converts executions reported by the gateway into local execution records. A gateway state maps
 * onto a local state, the execution id is parsed from its string form, and the referenced web task
 * is attached when the collection knows it.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class WebTaskExecutionMapper
    {
        public WebTaskExecutionState MapExecutionState(ExternalWebTaskExecutionState externalWebTaskExecutionState)
        {
            // Only Draft and Pending carry across as they are; every other tag, including any not
            // listed, becomes GatewayFinalFailed with a short text naming the gateway state it
            // came from.
            switch (externalWebTaskExecutionState.Tag)
            {
                case ExternalWebTaskExecutionState.Tags.Draft:
                    return WebTaskExecutionState.Draft;
                case ExternalWebTaskExecutionState.Tags.Pending:
                    return WebTaskExecutionState.Pending;
                case ExternalWebTaskExecutionState.Tags.InProgress:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state InProgress");
                case ExternalWebTaskExecutionState.Tags.GatewayFailed:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state GatewayFailed");
                case ExternalWebTaskExecutionState.Tags.Completed:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state Completed");
                case ExternalWebTaskExecutionState.Tags.Cancelled:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state Cancelled");
                case ExternalWebTaskExecutionState.Tags.CancellationRequested:
                    return WebTaskExecutionState.NewGatewayFinalFailed("CancellationRequested");
                case ExternalWebTaskExecutionState.Tags.Deleted:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state Deleted");
                default:
                    return WebTaskExecutionState.NewGatewayFinalFailed("state ReservedOrNotSupported");
            }
        }

        public WebTaskExecution FromGatewayWebTaskExecution(WebTasksCollection webTasksCollection, GatewayWebTaskExecution gatewayWebTaskExecution)
        {
            // The lookup uses the full reference reported by the gateway, and a null result means
            // the collection has no task for it.
            var webTaskAggregated = webTasksCollection.TryGetByFqn(gatewayWebTaskExecution.refersTo);

            var webTaskExecutionId = WebTaskExecutionId.FromString(gatewayWebTaskExecution.refersTo.externalWebTaskExecutionId);
            var updatedState = MapExecutionState(gatewayWebTaskExecution.externalWebTaskExecutionState);

            // A found task is wrapped in Some, and otherwise null stands for None, so the
            // execution is still built with no task attached. The remaining fields are copied from
            // the gateway record unchanged.
            var webTask = webTaskAggregated != null
                ? FSharpOption<WebTaskEntity>.Some(webTaskAggregated.Value.webTask)
                : null;

            return new WebTaskExecution(
                gatewayWebTaskExecution.refersTo,
                webTaskExecutionId,
                webTask,
                gatewayWebTaskExecution.traceParameterValues,
                gatewayWebTaskExecution.assignedParameters,
                gatewayWebTaskExecution.workerId,
                updatedState,
                gatewayWebTaskExecution.executionMessage);
        }
    }
}
