/*
 * Manages the set of worker accounts and keeps each one linked to the computing agent that
 * currently runs it. A concurrent map from account reference to account is the shared state. The
 * orchestrator starts and looks up agents, and the settings resolver holds and persists the list
 * of external account configurations. Changes that swap an agent go through the account's
 * PrepareChanging, StartMigrationTo and CompleteChangeAgent steps. Teardown of the old agent
 * usually waits for the new agent's startup-complete callback. After each change to the
 * collection, a snapshot of account-to-agent links is published on the event bus.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Security.Principal;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.ComputingAgents;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Extensions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;


namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    public class RunAsAccountsManager
        : IRunAsAccountsManager
    {
        #region Instance members

        /// <summary>
        /// Starts, finds, leases, stops and marks agents for removal; accounts store only an agent
        /// instance id, so every agent lookup goes through here.
        /// </summary>
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        /// <summary>
        /// Holds the persisted list of external account configurations; callers edit that list or
        /// its items, then call UpdateSettings to save.
        /// </summary>
        private readonly IRunAsAccountsSettingsResolver _agentAccountSettingsResolver;
        private readonly IAgentsOrchestratorMailBox _agentsOrchestratorMailBox;
        private readonly IComputingAgentContextBuilderFactory _computingAgentContextBuilderFactory;
        private readonly IRemoteRemoteAgentsSessionManager _remoteRemoteAgentsSessionManager;
        private readonly IEventBusPipe<RunAsAccountsManager> _eventBusPipe;

        /// <summary>
        /// Async-compatible mutex (count 1, max 1) that serialises the blocks which edit and
        /// persist the resolver's configurations. SemaphoreSlim is not reentrant, so a locked block
        /// must not call another method that takes it.
        /// </summary>
        private SemaphoreSlim _lock = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        /// <summary>
        /// Account reference to account; each account carries the instance id of the agent
        /// currently serving it, which is replaced when an account is restarted, recycled or given
        /// a new password.
        /// </summary>
        private ConcurrentDictionary<RunAsAccountRef, RunAsAccount> _runAsAgentsMap = new ();

        public RunAsAccountsManager(
            IAgentsOrchestrator agentsOrchestrator,
            IRunAsAccountsSettingsResolver agentAccountSettingsResolver,
            IAgentsOrchestratorMailBox agentsOrchestratorMailBox,
            IComputingAgentContextBuilderFactory computingAgentContextBuilderFactory,
            IRemoteRemoteAgentsSessionManager remoteRemoteAgentsSessionManager,
            IEventBusPipe<RunAsAccountsManager> eventBusPipe )
        {
            this._agentsOrchestrator = agentsOrchestrator;
            this._agentAccountSettingsResolver = agentAccountSettingsResolver;
            this._agentsOrchestratorMailBox = agentsOrchestratorMailBox;
            this._computingAgentContextBuilderFactory = computingAgentContextBuilderFactory;
            this._remoteRemoteAgentsSessionManager = remoteRemoteAgentsSessionManager;
            this._eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Publishes the current account-to-agent links built from the map. Failures are logged and
        /// swallowed, so a broken event bus never aborts the account operation that triggered it.
        /// </summary>
        private void RaiseCollectionChanged()
        {
            try
            {
                _eventBusPipe.EnqueueEvent(new RunAsAccountCollectionChangedEvent(GetActiveLinkedAgents()));
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, nameof(RaiseCollectionChanged) + " event triggering failed");
            }
        }

        /// <summary>
        /// Starts the agent before taking the lock or touching any state. If startup fails at once,
        /// the agent is stopped and a mapped exception is thrown, so a bad user name or password
        /// leaves no account in the map and nothing persisted.
        /// </summary>
        public async Task<RunAsAccount> CreateNewAndStartAsync(InitiatorContext initiatorContext, RunAsAccountCredentials runAsAccountCredentials, FSharpOption<string> workerLabel)
        {
            if (runAsAccountCredentials == null)
                throw new ArgumentNullException(nameof(runAsAccountCredentials));

            ExternalRunAsAccountSettings runAsAccountConfiguration = new ExternalRunAsAccountSettings(runAsAccountCredentials, workerLabel);

            var requestedContext = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(runAsAccountConfiguration);

            var agent = _agentsOrchestrator.StartAgent(requestedContext);

            // Only an immediate Failed status is checked here; an agent that fails later during
            // startup is still registered and saved.
            if (agent.Status is AgentStatus.Failed failedStatus)
            {
                agent.ChangeStateToStopped();
                RethrowAsHumanReadableException(failedStatus);
            }

            var account = new RunAsAccount(runAsAccountConfiguration, agent.AgentInstanceId);

            await _lock.WaitAsync().ConfigureAwait(false);

            try
            {
                // Map insert, settings persist, log and created event all run under the lock, so
                // two concurrent creations cannot interleave their saves.
                _runAsAgentsMap.TryAdd(account.RunAsAccountRef, account);
                RaiseCollectionChanged();

                _agentAccountSettingsResolver.RunAsAccountsConfigurations.Add(runAsAccountConfiguration);
                _agentAccountSettingsResolver.UpdateSettings();

                _eventBusPipe.LogInfo($"Worker '{runAsAccountConfiguration.FullVisibleName}' created");

                // A clone goes on the event so later edits to the live configuration do not change
                // what the event reports.
                _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationCreatedEvent(initiatorContext, runAsAccountConfiguration.Clone()));

                return account;
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Turns an agent's startup exception into a typed exception with a readable message. An
        /// unmapped Windows identity becomes a wrong-identity error, a Win32 failure becomes a
        /// wrong-password-or-misconfigured error with the Win32 message, and anything else becomes
        /// a plain Exception carrying only the message. This method always throws.
        /// </summary>
        private static void RethrowAsHumanReadableException(AgentStatus.Failed failed)
        {
            switch (failed.Exception)
            {
                case IdentityNotMappedException:
                    throw new RunAsAccountWrongWindowsIdentity("User not found, or can't be resolved");
                case Win32Exception ex:
                    throw new RunAsAccountWrongPasswordOrMisconfigured(ex.Message);
                default:
                    throw new Exception(failed.Exception.Message);
            }
        }

        /// <summary>
        /// Starts every agent, then waits until the expected number of startup-complete callbacks
        /// have fired. The returned value is the agent found for the default reference.
        /// </summary>
        public async Task<IComputingAgent> StartAllAndWaitInitializationCompletedAsync(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var requests = new List<IComputingAgent>();

            // The in-process agent is registered in the map but is not added to the awaited list.
            StartAgent(new InProcRunAsAccountSettings());

            foreach (var settings in _agentAccountSettingsResolver.RunAsAccountsConfigurations.Items)
            {
                requests.Add(StartAgent(settings));
            }

            // Awaited list size: one entry per stored configuration plus the default agent. With
            // two configurations, expectedCount is 3, and the wait ends on the third callback.
            requests.Add(GetDefaultAgent());

            int currentCount = 0;

            int expectedCount = requests.Count;

            var completionSource = new TaskCompletionSource<int>();

            foreach (var agentBridge in requests)
            {
                // Callbacks may run on different threads, so the counter is advanced with
                // Interlocked. TrySetResult lets any extra callbacks past the expected count run
                // without throwing.
                agentBridge.OnStartupComplete((_) =>
                    {
                        var count = Interlocked.Increment(ref currentCount);

                        if (count >= expectedCount)
                        {
                            completionSource.TrySetResult(count);
                        }

                        return Task.CompletedTask;
                    });
            }

            var inCaseOfAnyError = GetDefaultAgent();

            // The ReadyToInitialize stage report for the default agent is queued only after every
            // startup callback above has been registered.
            await _agentsOrchestratorMailBox.EnqueueAsync(new AgentStageReportEvent(
                    inCaseOfAnyError.AgentInstanceId,
                    new AgentReportedStage.ReadyToInitialize())).ConfigureAwait(false);

            RaiseCollectionChanged();

            // The token cancels only this wait; agents that were already started keep running.
            await completionSource.Task.WaitAsync(ct).ConfigureAwait(false);

            _eventBusPipe.LogInfo("All agents startup complete");

            return inCaseOfAnyError;
        }

        /// <summary>
        /// Starts an agent for one configuration and records the account in the map without taking
        /// the lock or raising a change event. Callers publish the change themselves. TryAdd leaves
        /// any existing entry with the same reference unchanged.
        /// </summary>
        private IComputingAgent StartAgent(RunAsAccountSettingsBase configuration)
        {
            var requestedContext = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(configuration);

            var agent = _agentsOrchestrator.StartAgent(requestedContext);

            var account = new RunAsAccount(configuration, agent.AgentInstanceId);

            _runAsAgentsMap.TryAdd(account.RunAsAccountRef, account);

            return agent;
        }

        /// <summary>
        /// Resolves in two steps: the account reference gives an agent instance id, and the
        /// orchestrator turns that id into the agent. It returns false if either step misses.
        /// </summary>
        public bool TryGetComputingAgent(RunAsAccountRef runAsAccountRef, out IComputingAgent computingAgentBridge)
        {
            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var account))
            {
                return _agentsOrchestrator.TryFindAgent(account.AgentInstanceId, out computingAgentBridge);
            }
            else
            {
                computingAgentBridge = null;
                return false;
            }
        }

        /// <summary>
        /// Same two-step resolution as TryGetComputingAgent, but the orchestrator hands out a long
        /// lease on the agent instead of a plain reference.
        /// </summary>
        public bool TryAcquireComputingAgentLease(RunAsAccountRef runAsAccountRef, out ILongLease<IComputingAgent> lease)
        {
            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var account))
            {
                return _agentsOrchestrator.TryAcquireAgentLease(account.AgentInstanceId, out lease);
            }
            else
            {
                lease = null;
                return false;
            }
        }

        public void ForcedDebugStop()
        {
        }

        /// <summary>
        /// Returns null when no agent is found for the default reference, because the result of the
        /// Try call is ignored.
        /// </summary>
        public IComputingAgent GetDefaultAgent()
        {
            TryGetComputingAgent(RunAsAccountRef.Default, out var defaultAgent);

            return defaultAgent;
        }

        /// <summary>
        /// Acts only on an account whose agent has Failed or can no longer be found; for an agent
        /// in any other status it does nothing. Runs synchronously and returns a completed task; a
        /// missing account throws.
        /// </summary>
        public Task RestartFailedAccountAsync(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef)
        {
            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount))
            {
                if (_agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var oldAgent))
                {
                    // The failed agent is kept until the new one finishes starting. Its stop, the
                    // collection change and the restarted event all come from the new agent's
                    // startup callback.
                    if (oldAgent.Status is AgentStatus.Failed)
                    {
                        runAsAccount.PrepareChanging();

                        var requestedContext = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(runAsAccount.RunAsAccountSettings);

                        var newAgent = this._agentsOrchestrator.StartAgent(requestedContext);

                        runAsAccount.StartMigrationTo(newAgent.AgentInstanceId);

                        newAgent.OnStartupComplete((nw) =>
                        {
                            runAsAccount.CompleteChangeAgent();

                            oldAgent.ChangeStateToStopped();

                            RaiseCollectionChanged();

                            _eventBusPipe.EnqueueEvent(new RunAsAccountRestartedEvent(
                                    initiatorContext,
                                    (runAsAccount.RunAsAccountSettings as ExternalRunAsAccountSettings)!,
                                    oldAgent.AgentInstanceId,
                                    newAgent.AgentInstanceId));

                            return Task.CompletedTask;
                        });
                    }
                }
                else
                {
                    // No old agent to wait on or stop here, so the account is switched to the new
                    // agent at once, without waiting for its startup.
                    runAsAccount.PrepareChanging();

                    var requestedContext = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(runAsAccount.RunAsAccountSettings);

                    var newAgent = this._agentsOrchestrator.StartAgent(requestedContext);

                    runAsAccount.StartMigrationTo(newAgent.AgentInstanceId);

                    runAsAccount.CompleteChangeAgent();

                    RaiseCollectionChanged();
                }
            }
            else
            {
                throw new Exception($"Account not found");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes an external account and its persisted configuration. The default reference is
        /// rejected. A missing or non-external account returns without doing anything.
        /// </summary>
        public async Task DeleteAccount(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("Default RunAs Account can't be deleted.");
            }

            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount))
            {
                var oldSettings = runAsAccount.RunAsAccountSettings;

                if (oldSettings is ExternalRunAsAccountSettings external)
                {
                    runAsAccount.PrepareChanging();

                    // Only the caller whose TryRemove succeeds continues, so two concurrent
                    // deletes of the same account run the teardown and settings removal once.
                    if (_runAsAgentsMap.TryRemove(runAsAccountRef, out _))
                    {
                        RaiseCollectionChanged();

                        runAsAccount.CompleteChangeAgent();

                        if (_agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var oldAgent))
                        {
                            // Removal of the old agent is deferred to its startup-complete
                            // callback instead of being done directly here.
                            oldAgent.OnStartupComplete((s) =>
                            {
                                _agentsOrchestrator.MarkForRemoval(s);

                                return Task.CompletedTask;
                            });
                        }

                        // The lock is taken only after the map and agent steps, and covers just
                        // the settings removal, persist, event and log.
                        await _lock.WaitAsync().ConfigureAwait(false);

                        try
                        {
                            _agentAccountSettingsResolver.RunAsAccountsConfigurations.Remove(external);

                            _agentAccountSettingsResolver.UpdateSettings();

                            _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationDeletedEvent(initiatorContext, external.Clone()));

                            _eventBusPipe.LogInfo($"Worker '{external.FullVisibleName}' removed");
                        }
                        finally
                        {
                            _lock.Release();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh array from the concurrent map. Enumerating a ConcurrentDictionary while
        /// others modify it does not throw, but it may not be a single point-in-time view.
        /// </summary>
        private ActiveLinkedAgent[] GetActiveLinkedAgents()
        {
            var output = new List<ActiveLinkedAgent>();

            foreach (var pair in this._runAsAgentsMap)
            {
                var account = pair.Value;

                output.Add(new ActiveLinkedAgent(account.RunAsAccountRef, account.AgentInstanceId, account.RunAsAccountSettings.MemoryLimit));
            }

            return output.ToArray();
        }

        /// <summary>
        /// Copies the map values and sorts them by visible name, ignoring case with ordinal
        /// comparison; for example "beta", "Alpha" comes back as "Alpha", "beta".
        /// </summary>
        public List<RunAsAccount> GetAll()
        {
            var accountsList = new List<RunAsAccount>();

            foreach (var pair in this._runAsAgentsMap)
            {
                accountsList.Add(pair.Value);
            }

            return accountsList
                .OrderBy(x=>x.FullVisibleName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public bool TryGetById(RunAsAccountRef runAsAccountRef, out RunAsAccount runAsAccount)
        {
            return _runAsAgentsMap.TryGetValue(runAsAccountRef, out runAsAccount);
        }

        /// <summary>
        /// Edits the live external configuration in place under the lock. Clones taken before and
        /// after the edit feed the changed event. The agent is not restarted.
        /// </summary>
        public async Task<RunAsAccount> ChangeTroubleshooting(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef, WorkerTroubleshootingConfiguration configuration)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("Troubleshooting for the Default RunAs Account can't be changed.");
            }

            await _lock.WaitAsync().ConfigureAwait(false);

            try
            {
                // A missing account and a non-external account are treated alike: the lock is
                // released in finally, then the not-found exception below is thrown.
                if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount) && runAsAccount.RunAsAccountSettings is ExternalRunAsAccountSettings configurationToModify)
                {
                    var before = configurationToModify.Clone();

                    configurationToModify.ChangeTroubleshooting(configuration);

                    var after = configurationToModify.Clone();

                    _agentAccountSettingsResolver.UpdateSettings();

                    RaiseCollectionChanged();

                    _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationChangedEvent(initiatorContext, before, after));

                    return runAsAccount;
                }
            }
            finally
            {
                _lock.Release();
            }

            throw new Exception("Worker not found or has a wrong type.");
        }

        /// <summary>
        /// Same in-place edit pattern as ChangeTroubleshooting, applied to the memory limit. The
        /// new limit appears in the next collection snapshot because the snapshot reads MemoryLimit
        /// from the account's settings.
        /// </summary>
        public async Task<RunAsAccount> ChangeMemoryLimit(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef, WorkerMemoryLimitConfiguration configuration)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("MemoryLimit for the Default RunAs Account can't be changed.");
            }

            await _lock.WaitAsync().ConfigureAwait(false);

            try
            {
                if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount) && runAsAccount.RunAsAccountSettings is ExternalRunAsAccountSettings configurationToModify)
                {
                    var before = configurationToModify.Clone();

                    configurationToModify.ChangeMemoryLimit(configuration);

                    var after = configurationToModify.Clone();

                    _agentAccountSettingsResolver.UpdateSettings();

                    RaiseCollectionChanged();

                    _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationChangedEvent(initiatorContext, before, after));

                    return runAsAccount;
                }
            }
            finally
            {
                _lock.Release();
            }

            throw new Exception("Worker not found or has a wrong type.");
        }

        /// <summary>
        /// Same in-place edit pattern, except the not-found exception is thrown inside the try, so
        /// finally still releases the lock before it propagates.
        /// </summary>
        public async Task<RunAsAccount> ChangeLabel(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef, FSharpOption<string> label)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("Label for Default RunAs Account can't be changed.");
            }

            await _lock.WaitAsync().ConfigureAwait(false);

            try
            {
                if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount) && runAsAccount.RunAsAccountSettings is ExternalRunAsAccountSettings configurationToModify)
                {
                    var before = configurationToModify.Clone();

                    configurationToModify.ChangeLabel(label);

                    var after = configurationToModify.Clone();

                    _agentAccountSettingsResolver.UpdateSettings();

                    _eventBusPipe.LogInfo($"Worker name changed: '{before.FullVisibleName}'=>'{after.FullVisibleName}'");

                    RaiseCollectionChanged();

                    _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationChangedEvent(initiatorContext, before, after));

                    return runAsAccount;
                }

                throw new Exception("Worker not found or has a wrong type.");
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Starts a replacement agent with the new password, then persists the new credentials and
        /// retires the old agent once the new one has started. A missing account throws; a
        /// non-external one returns without doing anything.
        /// </summary>
        public async Task ChangePassword(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef, string password)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("Password for Default RunAs Account can't be changed.");
            }

            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount))
            {
                var oldSettings = runAsAccount.RunAsAccountSettings;

                if (oldSettings is ExternalRunAsAccountSettings external)
                {
                    runAsAccount.PrepareChanging();

                    try
                    {
                        if (_agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var oldAgent))
                        {
                            // The old agent's running state is saved before the replacement agent
                            // is started.
                            oldAgent.SaveRunningState();
                        }

                        // The user name is taken from the stored Windows credentials, so only the
                        // password changes.
                        var credentials = (external.Credentials as RunAsAccountCredentials.WindowsAccountCredentials)!;

                        var updatedAccountCredentials = new WindowsAccountCredentials(credentials.Item.UserAccount, password);

                        var updatedCredentials = RunAsAccountCredentials.NewWindowsAccountCredentials(updatedAccountCredentials);

                        var context = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(runAsAccount.RunAsAccountSettings);

                        // The context built from the stored settings still holds the old
                        // credentials. Only its drive-mapping resolver is kept, and a new
                        // external-process context is built with the updated credentials.
                        var requestedContext = new ComputingAgentContext.ExternalProcess(external, context.DriveMappingSettingsResolver, updatedCredentials);

                        var newAgent = this._agentsOrchestrator.StartAgent(requestedContext);

                        // A new agent that fails at once is stopped and the exception is rethrown
                        // before the stored credentials are changed, so a wrong password leaves
                        // the persisted settings untouched.
                        if (newAgent.Status is AgentStatus.Failed failedStatus)
                        {
                            newAgent.ChangeStateToStopped();
                            RethrowAsHumanReadableException(failedStatus);
                        }

                        runAsAccount.StartMigrationTo(newAgent.AgentInstanceId);

                        RaiseCollectionChanged();

                        // Credentials are replaced in place and persisted under the lock, after
                        // migration has begun and outside the agent-start steps.
                        await _lock.WaitAsync().ConfigureAwait(false);

                        try
                        {
                            var before = external.Clone();

                            external.ChangeCredentials(updatedCredentials);

                            this._agentAccountSettingsResolver.UpdateSettings();

                            _eventBusPipe.EnqueueEvent(new RunAsAccountConfigurationChangedEvent(
                                initiatorContext,
                                before,
                                external.Clone()));
                        }
                        finally
                        {
                            _lock.Release();
                        }

                        newAgent.OnStartupComplete((completedStatus) =>
                        {
                            try
                            {
                                // here we point on the running state of an old account before we replace it with the newer one
                                if(this._agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var updatedAccount))
                                {
                                    this._agentsOrchestrator.MarkForRemoval(updatedAccount);
                                }
                            }
                            finally
                            {
                                // In finally, so the account leaves its changing state and the
                                // change is published even if the lookup or the removal mark
                                // throws.
                                runAsAccount.CompleteChangeAgent();

                                RaiseCollectionChanged();
                            }
                                
                            return Task.CompletedTask;
                        });
                    }
                    catch (Exception)
                    {
                        runAsAccount.CompleteChangeAgent();
                        throw;
                    }
                }
            }
            else
            {
                throw new Exception($"Account not found");
            }
        }

        /// <summary>
        /// Replaces a running external agent with a fresh one for the same settings. Any other
        /// status throws. A non-external account, or one whose agent cannot be found, returns
        /// without doing anything.
        /// </summary>
        public void Recycle(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef)
        {
            if (runAsAccountRef.IsDefault)
            {
                throw new Exception("Default RunAs Account can't be recycled.");
            }

            if (_runAsAgentsMap.TryGetValue(runAsAccountRef, out var runAsAccount))
            {
                var oldSettings = runAsAccount.RunAsAccountSettings;

                if (oldSettings is ExternalRunAsAccountSettings external
                    && _agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var oldAgent))
                {
                    if (oldAgent.Status is AgentStatus.Running)
                    {
                        runAsAccount.PrepareChanging();

                        oldAgent.SaveRunningState();

                        var requestedContext = _computingAgentContextBuilderFactory.BuildAgentTypeConfiguration(runAsAccount.RunAsAccountSettings);

                        var newAgent = this._agentsOrchestrator.StartAgent(requestedContext);

                        runAsAccount.StartMigrationTo(newAgent.AgentInstanceId);

                        RaiseCollectionChanged();

                        // The old agent keeps serving until the new one reports startup complete;
                        // only then is the account switched, the old agent marked for removal and
                        // the recycled event sent.
                        newAgent.OnStartupComplete((s) =>
                        {
                            runAsAccount.CompleteChangeAgent();

                            _agentsOrchestrator.MarkForRemoval(oldAgent);

                            RaiseCollectionChanged();

                            _eventBusPipe.EnqueueEvent(new RunAsAccountRecycledEvent(
                                    initiatorContext,
                                    external,
                                    oldAgent.AgentInstanceId,
                                    newAgent.AgentInstanceId));

                            return Task.CompletedTask;
                        });
                    }
                    else
                    {
                        throw new Exception("Recycle is not allowed for current account state.");
                    }
                }
            }
            else
            {
                throw new Exception($"Account not found");
            }
        }

        /// <summary>
        /// Delegates to the orchestrator; the account map and the persisted settings are left
        /// unchanged.
        /// </summary>
        public async Task StopAll()
        {
            await _agentsOrchestrator.StopAllAgents().ConfigureAwait(false);
        }
        #endregion
    }
}
