/*
 * Tracks the server's lifecycle state behind a lock and lets it only move forward to a higher
 * GlobalServerStatus value. It enqueues an event on the event bus pipe when the new state is
 * CoreServicesStarted, Started or Stopping. The readiness queries read that state under the same
 * lock, while a free-text description is kept in a volatile field for readers on other threads.
 * BeginShutdown moves the state to Stopping and then shuts down the event bus resolved from the
 * service provider.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Singleton service that enables the web server until the Spaces are loaded or whatever is the required state.
    /// </summary>
    public class GlobalServerStatusService : IGlobalServerStatusService
    {
        private readonly IEventBusPipe<GlobalServerStatusService> _eventBusPipe;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Starts at the enum's default value and only increases through SetStep.
        /// </summary>
        private GlobalServerStatus _globalServerStatus;
        /// <summary>
        /// Stays true after the state moves on to a later value such as Stopping, so it records
        /// that startup once completed.
        /// </summary>
        private bool _reachedStarted;
        private readonly object _statusLock = new();

        private volatile string _description = "";

        public GlobalServerStatusService(
            IEventBusPipe<GlobalServerStatusService> eventBusPipe,
            IInitiatorContextFactory initiatorContextFactory,
            IServiceProvider serviceProvider)
        {
            _eventBusPipe = eventBusPipe;
            _initiatorContextFactory = initiatorContextFactory;
            _serviceProvider = serviceProvider;
        }


        public GlobalServerStatus GlobalServerStatus
        {
            get
            {
                lock (_statusLock)
                {
                    return _globalServerStatus;
                }
            }
        }

        /// <summary>True only if the server has ever reached the Started state (spaces loaded).</summary>
        public bool WasFullyInitialized
        {
            get
            {
                lock (_statusLock)
                {
                    return _reachedStarted;
                }
            }
        }

        /// <summary>Monitoring from external thread</summary>
        public string Description => this._description;

        /// <summary>
        /// The two steps run in separate try blocks, so the event bus is still shut down when
        /// setting Stopping or enqueuing its event throws. Both failures are logged, not rethrown.
        /// </summary>
        public void BeginShutdown()
        {
            try
            {
                SetStep(GlobalServerStatus.Stopping);
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "Failed to emit ServerStoppingEvent");
            }

            try
            {
                // The event bus service is resolved from the provider at the time of the call, not
                // held as a field.
                _serviceProvider.GetRequiredService<IEventBusService>().BeginShutdown();
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, "Event bus shutdown failed during BeginShutdown");
            }
        }

        public void SetStep(GlobalServerStatus state)
        {
            lock (_statusLock)
            {
                // Requests for the current or a lower state are ignored, so repeated calls do not
                // emit a duplicate event.
                if (state <= _globalServerStatus)
                {
                    return;
                }

                var prev = _globalServerStatus;
                _globalServerStatus = state;
                if (state == GlobalServerStatus.Started)
                {
                    _reachedStarted = true;
                }

                // The event is enqueued while the lock is held, so events follow the order of the
                // transitions. Only the target state is announced: jumping from the initial state
                // straight to Started emits ServerStartedEvent without
                // ServerCoreServicesStartedEvent.
                EmitTransitionEvent(prev, state);
            }
        }

        private void EmitTransitionEvent(GlobalServerStatus prev, GlobalServerStatus next)
        {
            if (next == GlobalServerStatus.CoreServicesStarted && next != prev)
            {
                _eventBusPipe.EnqueueEvent(
                    new ServerCoreServicesStartedEvent(
                        _initiatorContextFactory.ForSystemModule<GlobalServerStatusService>()));
            }
            else if (next == GlobalServerStatus.Started && next != prev)
            {
                _eventBusPipe.EnqueueEvent(
                    new ServerStartedEvent(
                        _initiatorContextFactory.ForSystemModule<GlobalServerStatusService>()));
            }
            else if (next == GlobalServerStatus.Stopping && next != prev)
            {
                _eventBusPipe.EnqueueEvent(
                    new ServerStoppingEvent(
                        _initiatorContextFactory.ForSystemModule<GlobalServerStatusService>()));
            }
        }

        /// <summary>
        /// A null text is stored as an empty string, so Description never returns null.
        /// </summary>
        public void SetDescription(string? text) => this._description = text ?? "";
        public bool IsReady()
        {
            return this.GlobalServerStatus == GlobalServerStatus.Started;
        }

        public bool IsStopping()
        {
            return this.GlobalServerStatus == GlobalServerStatus.Stopping;
        }

        /// <summary>
        /// Relies on enum ordering: any state below CoreServicesStarted counts as initializing.
        /// </summary>
        public bool IsInitializing()
        {
            return this.GlobalServerStatus < GlobalServerStatus.CoreServicesStarted;
        }
    }
}
