/*
 * Empty abstract base that groups computation events under SystemEventBase and adds no members.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.Computations;

public abstract class ComputationEventBase : SystemEventBase
{
    protected ComputationEventBase()
    {
    }
}
