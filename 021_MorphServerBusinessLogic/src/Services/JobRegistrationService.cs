/*
 * Tracks one CancellationTokenSource per distributed job id in a TTL dictionary, so separate
 * callers can register for, cancel and complete the same job by id. Register and Cancel both get
 * or create the entry. If Cancel arrives before Register, the token handed out later is already
 * cancelled. Complete removes and disposes the source, and entries that expire are disposed by the
 * cleanup action installed in the constructor.
 */
using Morph.Server.FSLogic.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services
{
    public class JobRegistrationService : IJobRegistrationService
    {
        private readonly ITTLConcurrentDictionary<Guid, CancellationTokenSource> _registeredJobs;

        public JobRegistrationService(ITTLConcurrentDictionary<Guid, CancellationTokenSource> registeredJobs)
        {
            _registeredJobs = registeredJobs;
            // Without this hook, sources dropped on expiry would never be disposed.
            _registeredJobs.SetTtlRemovalCleanupAction(ItemCleanupAction);
        }

        private void ItemCleanupAction(Guid jobId, CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSource.Dispose();
        }

        private CancellationTokenSource GetOrCreate(Guid distributedJobId)
        {
            // The update factory returns the existing source, so every caller for an id shares one
            // token. Each call passes an expiry of 60 minutes from the current UTC time.
            return _registeredJobs.AddOrUpdateWithFactory(
                distributedJobId,
                guid =>
                {
                    return new CancellationTokenSource();
                },
                (guid, source) =>
                {
                    return source;
                }, DateTime.UtcNow.AddMinutes(60));
        }

        public CancellationToken Register(Guid distributedJobId)
        {
            return GetOrCreate(distributedJobId).Token;
        }

        public void Cancel(Guid distributedJobId)
        {
            GetOrCreate(distributedJobId).Cancel();
        }

        public void Complete(Guid distributedJobId)
        {
            // Completing an unknown or already removed id does nothing.
            if (_registeredJobs.TryRemoveItem(distributedJobId, out var value))
            {
                value.Dispose();
            }
        }
    }
}
