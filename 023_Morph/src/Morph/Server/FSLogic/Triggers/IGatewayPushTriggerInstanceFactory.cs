/*
 * Creates push trigger instances, each wired to the callback it reports its events to.
 */
namespace Morph.Server.FSLogic.Triggers
{
    using Morph.Server.FSLogic.Models.Triggers;


    public interface IGatewayPushTriggerInstanceFactory 
    { 
        IGatewayPushTriggerInstance CreateInstance(
            IGatewayPushTriggerInstanceCallback callback);
    }
}
