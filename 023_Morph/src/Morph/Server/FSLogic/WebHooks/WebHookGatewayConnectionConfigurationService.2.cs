/*
 * Generates a new gateway key pair asynchronously. It builds a GatewayKeyPairGenerationStep that
 * holds this service, with its factory, settings resolver, keystore, event pipe and semaphore, and
 * the caller's token, then runs that step as a Task.
 */
using System;
using System.Threading;
namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class WebHookGatewayConnectionConfigurationService : global::Morph.Server.FSLogic.Interfaces.IWebHookGatewayConnectionConfigurationService
    {
        internal Morph.Server.FSLogic.Interfaces.IWebHookApiClientFactory webHookApiClientFactory;
        
        internal Morph.Server.FSLogic.Interfaces.IWebHookGatewaySettingResolver settingsResolver;
        
        internal Morph.Server.FSLogic.Interfaces.IWebhookGatewayKeystore keystore;
        
        internal Morph.Server.FSLogic.Interfaces.IEventBusPipe<Morph.Server.FSLogic.WebHooks.WebHookGatewayConnectionConfigurationService> eventBusPipe;
        
        internal SemaphoreSlim _lock;
        
        public System.Threading.Tasks.Task<Morph.Server.FSLogic.Models.WebHookGateway.GatewayKeyPairContainer> GenerateNewKeyPairAsync(global::System.Threading.CancellationToken cancellationToken)
        {
            // The token goes to the step unchanged. Nothing here checks it before the step is
            // created, so an already cancelled token still produces a step.
            return Ply.TplPrimitives.runAsTask<Morph.Server.FSLogic.Models.WebHookGateway.GatewayKeyPairContainer>(new global::App.Connectors.GatewayKeyPairGenerationStep(
                                    this,
                                    cancellationToken));
        }
    }
}
