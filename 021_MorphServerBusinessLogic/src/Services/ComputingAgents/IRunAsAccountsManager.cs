/*
 * Manages run-as accounts and their computing agents: starting all agents, lookup of agents and
 * accounts by RunAsAccountRef, creation, restart, changes to password, label, memory limit and
 * troubleshooting settings, recycling, deletion, stopping and leasing. Every account change takes
 * an InitiatorContext as its first argument.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Infrastructure.Retry;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IRunAsAccountsManager
{
    /// <summary>
    /// Starts all agents and returns a single IComputingAgent once initialization is complete; it
    /// accepts a cancellation token.
    /// </summary>
    Task<IComputingAgent> StartAllAndWaitInitializationCompletedAsync(CancellationToken ct);
    bool TryGetComputingAgent(RunAsAccountRef runAsAccountRef, out IComputingAgent computingAgentBridge);

    void ForcedDebugStop();
    IComputingAgent GetDefaultAgent();

    /// <summary>
    /// The attribute sets RetryCount to 700 and RetryInSec to 2; read as a count and a spacing,
    /// that covers up to 1400 seconds, about 23 minutes.
    /// </summary>
    [RetriableTask(RetryCount = 700, RetryInSec = 2)]
    Task<RunAsAccount> CreateNewAndStartAsync(
        InitiatorContext initiatorContext, 
        RunAsAccountCredentials credentials,
        FSharpOption<string> workerLabel);

    Task RestartFailedAccountAsync(
        InitiatorContext initiatorContext, 
        RunAsAccountRef runAsAccountRef);
    List<RunAsAccount> GetAll();
    bool TryGetById(RunAsAccountRef runAsAccountRef, out RunAsAccount runAsAccount);

    Task ChangePassword(
        InitiatorContext initiatorContext,
        RunAsAccountRef runAsAccountRef,
        string password);

    Task<RunAsAccount> ChangeLabel(
        InitiatorContext initiatorContext, 
        RunAsAccountRef runAsAccountRef, 
        FSharpOption<string> label);

    Task<RunAsAccount> ChangeMemoryLimit(
        InitiatorContext initiatorContext, 
        RunAsAccountRef runAsAccountRef, 
        WorkerMemoryLimitConfiguration configuration);
    
    Task<RunAsAccount> ChangeTroubleshooting(
        InitiatorContext initiatorContext, 
        RunAsAccountRef runAsAccountRef, 
        WorkerTroubleshootingConfiguration configuration);

    Task StopAll();
    /// <summary>
    /// Recycle is synchronous and void, unlike the other account changes, so callers get no task to
    /// await.
    /// </summary>
    void Recycle(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef);
    Task DeleteAccount(InitiatorContext initiatorContext, RunAsAccountRef runAsAccountRef);
    /// <summary>
    /// Lease counterpart of TryGetComputingAgent, returning the agent inside an ILongLease.
    /// </summary>
    bool TryAcquireComputingAgentLease(RunAsAccountRef spaceSecurityRunAsAccountRef, out ILongLease<IComputingAgent> o);
}
