/*
 * Leases computing agents: a short lease is only tried and may be refused, a long lease is
 * acquired, and removal is marked alongside a ResourceRemoved event.
 */
using System;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

public interface ILeaseManager<T> where T : IComputingAgent
{
    bool TryAcquireShortLease(T resource);
    ILongLease<T> AcquireLongLease(T resource);
    void MarkForRemoval(T resource);
    event EventHandler<T> ResourceRemoved;
}
