/*
 * Records whether a webhook endpoint in a tenant has an action for received pushes, and returns
 * the stored binding when the change succeeds. Saving is synchronous through the configurations
 * context, and its outcome is wrapped in a completed task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public partial class WebHookTaskBoundService : IWebHookTaskBoundService
    {
        internal IConfigurationsDbContext dbContext;

        public WebHookTaskBoundService(IConfigurationsDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public Task<FSharpOption<WebHookEndpointBindingEntity>> ChangeTaskBoundAsync(string tenantId, string endpointId, OnPushReceivedAction onPushReceivedAction)
        {
            var boundness = new WebHookEndpointBindingEntity(tenantId, endpointId, onPushReceivedAction);

            // A true result from the context yields Some carrying the same entity just built, and
            // false yields None, so callers learn of a failed change only through an empty option.
            var changeHasTaskResult = dbContext.SetWebHookEndpointHasProjectAction(boundness, onPushReceivedAction)
                ? FSharpOption<WebHookEndpointBindingEntity>.Some(boundness)
                : FSharpOption<WebHookEndpointBindingEntity>.None;

            return Task.FromResult(changeHasTaskResult);
        }
    }
}
