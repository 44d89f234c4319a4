/*
 * Replaces a space's repository file with a prepared temporary file while the space's shared
 * connectors and mutable state are frozen. One replacement runs at a time per service instance.
 * The file swap is retried with growing waits, and the freeze deadline is pushed forward before
 * each wait. The freeze is always lifted at the end, and the temp file is removed whether or not
 * the swap succeeded.
 */
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    public class RepositoryHotSwapService : IRepositoryHotSwapService
    {
        private readonly ISpaceSharedConnectorsService _connectorsService;

        private readonly ISpaceMutableStateService _mutableStateService;

        /// <summary>
        /// Guards against overlapping replacements: a second caller waits at most one second, then
        /// gets an exception instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim _noReentrancySemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Private object passed as the scope to Freeze/Unfreeze, so that only this service's
        /// freeze is lifted by ReleaseLock.
        /// </summary>
        private readonly object _hotSwapFreezeScope = new object();

        public RepositoryHotSwapService(ISpaceSharedConnectorsService connectorsService, ISpaceMutableStateService mutableStateService)
        {
            _connectorsService = connectorsService;
            _mutableStateService = mutableStateService;
        }

        public async Task ReplaceRepositoryWithTempFile(IServerSpace serverSpace, string tempSourceFile, string destinationFile, CancellationToken token)
        {
            // WaitAsync returns false on timeout, but throws if the token is cancelled while
            // waiting.
            if (!await _noReentrancySemaphore.WaitAsync(TimeSpan.FromSeconds(1), token))
            {
                throw new Exception("Another exclusive repository replacement operation is already in progress");
            }

            try
            {
                async Task DoInLock()
                {
                    //Clear any pools where it might be storing connection handles to source files
                    SQLiteConnection.ClearAllPools();

                    //GC will force release of files, as finalizers are started on different thread (not sure if needed).
                    GC.Collect();

                    // Gives released handles and finalizers a moment before the destination is
                    // touched; a cancelled token throws here.
                    await Task.Delay(100, token).ConfigureAwait(false);

                    if (File.Exists(destinationFile))
                    {
                        File.Delete(destinationFile);
                    }

                    File.Move(tempSourceFile, destinationFile);
                }

                // The freeze carries an expiry time, so even if the freeze is never lifted it ends
                // after about one second.
                IssueLock(serverSpace, DateTime.UtcNow + TimeSpan.FromSeconds(1));
                try
                {
                    // Runs six attempts (0 through 5); any exception from DoInLock, including
                    // cancellation of its inner delay, is caught and retried.
                    for (int attempts = 0; attempts <= 5; attempts++)
                    {
                        token.ThrowIfCancellationRequested();
                        Exception? ex = null;

                        try
                        {
                            await DoInLock();
                            return;
                        }
                        catch (Exception e)
                        {
                            ex = e;
                        }

                        if (ex != null)
                        {
                            // Waits grow by 3000 ms per attempt: 500, 3500, 6500, 9500 and 12500
                            // ms for attempts 0 to 4.
                            int delay = 500 + 500 * attempts * 6;
                            if (attempts == 5)
                            {
                                // On the sixth failure, rethrows the last error with its original
                                // stack trace.
                                ExceptionDispatchInfo.Capture(ex).Throw();
                            }

                            // Extends the freeze to one second past the coming wait, so the space
                            // stays frozen until the next attempt.
                            IssueLock(serverSpace, DateTime.UtcNow + TimeSpan.FromMilliseconds(delay + 1000));
                            await Task.Delay(delay, token).ConfigureAwait(false);
                        }
                    }
                }
                finally
                {
                    ReleaseLock(serverSpace);
                    // After a successful move the temp file no longer exists; after a failure it
                    // is removed here.
                    if (File.Exists(tempSourceFile))
                    {
                        File.Delete(tempSourceFile);
                    }
                }
            }
            finally
            {
                _noReentrancySemaphore.Release();
            }
        }

        private void ReleaseLock(IServerSpace serverSpace)
        {
            _connectorsService.Unfreeze(serverSpace.NameNormalized, _hotSwapFreezeScope);
            _mutableStateService.Unfreeze(serverSpace.NameNormalized, _hotSwapFreezeScope);
        }

        private void IssueLock(IServerSpace serverSpace, DateTime till)
        {
            _connectorsService.Freeze(serverSpace.NameNormalized, _hotSwapFreezeScope, till);
            _mutableStateService.Freeze(serverSpace.NameNormalized, _hotSwapFreezeScope, till);
        }
    }
}
