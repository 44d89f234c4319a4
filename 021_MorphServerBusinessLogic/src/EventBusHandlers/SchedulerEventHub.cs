/*
 * Keeps the scheduler manager in step with space events. When a space's tasks feature changes, the
 * hub attaches the new tasks repository or detaches the space's tasks. When a space disappears,
 * the hub reports that to the scheduler manager. Any other SpaceEventBase message is ignored. The
 * method runs synchronously and returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class SchedulerEventHub : QueuedSingleEventHandlerBase<SpaceEventBase>
    {
        private readonly SchedulerManager _schedulerManager;

        public SchedulerEventHub(IMailboxQueue<SpaceEventBase> queue, IServerLogger directLogger,
            IEventBusService eventBus, SchedulerManager schedulerManager) : base(queue, directLogger, eventBus)
        {
            _schedulerManager = schedulerManager;
        }

        public override Task HandleAsync(SpaceEventBase message)
        {
            if (message is SpaceTasksFeatureStateChanged featureChange)
            {
                // GetData yields an F# option-style value; IsSome tells whether the new state
                // carries a tasks repository.
                var newTasksRepOpt = featureChange.NewState.GetData();
                if (newTasksRepOpt.IsSome())
                {
                    // Attaches whenever the new state has data, without checking the previous
                    // state, so a change from one repository to another also goes through here.
                    _schedulerManager.AttachTasks(newTasksRepOpt.Value.ServerTasksRepository);
                }
                else
                {
                    // Reached only when the new state has no data. For example, a feature switched
                    // off (previous Some, new None) detaches the space, while None to None does
                    // nothing.
                    var prevState = featureChange.PrevState.GetData();
                    if (prevState.IsSome())
                    {
                        _schedulerManager.DetachTasks(featureChange.SpaceName);
                    }
                }
            }
            else if(message is SpaceDisappearedEvent sde)
            {
                // A disappeared space is passed by name only; what the scheduler then does is left
                // to SchedulerManager.
                _schedulerManager.SpaceDisappeared(sde.SpaceName);
            }

            return Task.CompletedTask;
        }

        public override Type[] KnownMessageTypes
        {
            get
            {
                return new Type[]
                {
                    typeof(SpaceTasksFeatureStateChanged),
                    typeof(SpaceDisappearedEvent)
                };
            }
        }
    }
}
