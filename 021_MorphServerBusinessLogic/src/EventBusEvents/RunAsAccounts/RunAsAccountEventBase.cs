/*
 * Common base placing run-as account events under the system event type.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.RunAsAccounts
{
    public abstract class RunAsAccountEventBase : SystemEventBase
    {
        protected RunAsAccountEventBase() { }
    }
}
