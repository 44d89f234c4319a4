namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.FSLogic.Models.WebTasks;
    using Morph.WebHook.ApiModels.WebTask;
    using Morph.WebHook.Client;

    // The mapping of a gateway execution the execution sync workflows call (GatewayWebTaskExecutionModelMapper.cs,
    // out, holds the rest of the mapper: the submission data it decodes, which stands nowhere).
    internal static partial class GatewayWebTaskExecutionModelMapper
    {
        /// <summary>An execution the gateway answers, under the name the caller built for it, with the web user who submitted it.</summary>
        internal static GatewayWebTaskExecution ToModel(GatewayWebTaskExecutionFqn gatewayWebTaskExecutionFqn, IWebTaskExecutionClient apiClient, WebTaskExecutionDto dto) =>
            new GatewayWebTaskExecution(gatewayWebTaskExecutionFqn, new GatewayUserIdentity { email = dto.UserEmail });
    }
}
