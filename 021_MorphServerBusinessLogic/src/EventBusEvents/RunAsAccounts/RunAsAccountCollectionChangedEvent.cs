/*
 * Event signalling that the set of run-as accounts changed; carries no data.
 */
namespace Morph.Server.BusinessLogic.EventBusEvents.RunAsAccounts
{
    public sealed class RunAsAccountCollectionChangedEvent : RunAsAccountEventBase
    {
        public RunAsAccountCollectionChangedEvent() { }
    }
}
