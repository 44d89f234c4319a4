/*
 * Keeps one scheduler state holder per composite trigger source id in a concurrent dictionary and
 * routes polling, name refresh, firing and removal to that holder. InitAsync must store the server
 * space before InitFromState runs, because the callbacks read it when they raise events. Fired
 * schedules and model changes come back through SchedulerStatusCallback, which turns them into
 * events on the event bus pipe, tagged with the server space's normalized name and the job id
 * taken from the trigger id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using Renmerix.Scheduler;
using Renmerix.Server.Contracts.Entities.Triggers;
using Renmerix.Server.Contracts.Entities.Triggers.Primitives;
using Renmerix.Server.FSLogic.Events;
using Renmerix.Server.FSLogic.Models;
using Renmerix.Server.FSLogic.Models.Triggers;
using Renmerix.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Renmerix.Server.FSLogic.Triggers.Scheduler.ContentScanners;
using Renmerix.Server.FSLogic.Triggers.Scheduler.Ticker;

namespace Renmerix.Server.FSLogic.Triggers.Scheduler
{
    public partial class SchedulerController :
        ITriggerController,
        ISchedulerController
    {
        /// <summary>
        /// Shared by every method here; an id missing from it is treated as having no trigger,
        /// never as an error.
        /// </summary>
        private ConcurrentDictionary<CompositeTriggerSourceId, ISchedulerStateHolder> triggers = new ConcurrentDictionary<CompositeTriggerSourceId, ISchedulerStateHolder>();

        public async Task InitAsync(IServerSpace serverSpace)
        {
            _serverSpace = serverSpace;
        }

        public async Task InitFromState(List<TriggerDescriptor> list)
        {
            // Select is lazy, so the starts begin when Task.WhenAll enumerates them and all run
            // concurrently; an empty list finishes at once.
            var tasks = list.Select(descr => StartTaskAsync(descr.TriggerId, descr.Config));

            await Task.WhenAll(tasks);

            // Checked only after the starts finish, so they still run when InitAsync was skipped
            // and the exception surfaces afterwards.
            if (_serverSpace == null)
            {
                throw new NullReferenceException("_serverSpace == null for SchedulerController");
            }
        }

        public async Task ShutdownAsync()
        {
            // Stops all holders in parallel but leaves their entries in the dictionary.
            await Task.WhenAll(triggers.Select(t => t.Value.Stop()));
        }

        public async Task<TriggerDataModel?> PollTriggerAsync(CompositeTriggerSourceId id)
        {
            // Some returns its argument unchanged, so an unknown id gives a null result instead of
            // a model.
            var stateMachineT = triggers.TryGetValue(id, out var stateMachine)
                ? Some(stateMachine)
                : null;

            if (stateMachineT == null) return null;
            var model = await stateMachineT.BuildModel();

            return model;
        }

        public async ValueTask<TriggerDataModel[]> PollTriggersAsync(IEnumerable<CompositeTriggerSourceId> ids)
        {
            // Unknown ids are dropped, so the array can be shorter than ids and does not line up
            // with them by position; a repeated id builds its model twice.
            var tasks = ids
                .Select(id => triggers.TryGetValue(id, out var stateMachine)
                    ? Some(stateMachine)
                    : null)
                .Where(maybe => maybe != null)
                .Select(maybe => maybe!)
                .Select(c => c.BuildModel());

            var result = await Task.WhenAll(tasks);
            return result;
        }

        public async Task UpdateNames(IEnumerable<CompositeTriggerSourceId> ids)
        {
            foreach (var id in ids)
            {
                var job = getJobById(getJobIdFromTriggerSourceId(id));
                // Disabled jobs get no new name and keep whatever their holder last showed.
                if(!job.Enabled) continue;
                var namer = getNamePatternGenerator(job);

                var name = namer.GenerateNameOnTickSuccess();
                // The generated name is passed as the next-run-time text, and only if the trigger
                // is still registered.
                if(triggers.TryGetValue(id, out var stateMachineHolder))
                    await stateMachineHolder.RefreshNextRunTime(name);

            }
        }

        /// <summary>
        /// Only refreshes the shown next run time; the overload below also starts the scheduled
        /// task with its schedule.
        /// </summary>
        public async Task FireScheduledTask(CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime)
        {
            if (triggers.TryGetValue(compositeTriggerSourceId, out var stateMachineHolder))
            {
                await stateMachineHolder.RefreshNextRunTime(nextStartTime);
            }

        }

        public async Task FireScheduledTask(CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime, ScheduleBase schedule)
        {
            if (triggers.TryGetValue(compositeTriggerSourceId, out var stateMachineHolder))
            {
                await stateMachineHolder.StartScheduledTask(nextStartTime, schedule);
            }
        }

        /// <summary>
        /// Only drops the entry, without calling Stop on the holder.
        /// </summary>
        public async ValueTask MarkForRemoval(CompositeTriggerSourceId triggerHookId)
        {
            triggers.TryRemove(triggerHookId, out _);
        }

        #region ISchedulerStatusCallback
        
        /// <summary>
        /// Bound to one trigger id so a holder can report back without knowing the controller's
        /// dictionary.
        /// </summary>
        class SchedulerStatusCallback :
            ISchedulerStatusCallback
        {
            private readonly CompositeTriggerSourceId _id;
            private readonly SchedulerController _this;

            public SchedulerStatusCallback(SchedulerController @this, CompositeTriggerSourceId id)
            {
                _this = @this;
                _id = id;
            }

            public async ValueTask RaiseBoundTask(TriggerDataModel model, ScheduleBase schedule)
            {
                var jobId = _this.getJobIdFromTriggerSourceId(_id);
                // The initiator is built from the job id and the schedule, so the raised event
                // records which schedule fired.
                var initiator = _this.createTaskTriggerInitiator(jobId, schedule);
                _this.eventBusPipe.EnqueueEvent(new TaskBoundTriggerRaisedEvent(initiator, _this._serverSpace.NameNormalized, jobId, model));
            }

            public async ValueTask NotifyModelChanged(TriggerDataModel model)
            {
                // Model changes are attributed to this system module rather than to a schedule.
                var initiator = _this.initiatorContextFactory.ForSystemModule<SchedulerController>();
                _this.eventBusPipe.EnqueueEvent(new TaskBoundTriggerModelChangedEvent(initiator, _this._serverSpace.NameNormalized, _this.getJobIdFromTriggerSourceId(_id), model));
            }
        }

        #endregion

        /// <summary>
        /// Detaching goes through the same dictionary removal as MarkForRemoval.
        /// </summary>
        public async ValueTask DetachTriggerSource(CompositeTriggerSourceId id)
        {
            await MarkForRemoval(id);
        }

        private static ISchedulerStateHolder? Some(ISchedulerStateHolder stateMachine)
        {
            if (stateMachine == null) return null;
            return stateMachine;
        }

        public async Task Status()
        {
        }
    }
}
