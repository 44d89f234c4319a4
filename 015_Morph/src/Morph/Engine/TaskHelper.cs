using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    /// <summary>
    /// Task helpers of the engine.
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Starts the given functions, at most one per processor at a time, and completes when all
        /// the started tasks have completed. No new one starts once the token is cancelled (the
        /// returned task is then cancelled); a failed task fails the whole.
        /// </summary>
        public static async Task WhenAllThrottled(CancellationToken token, FSharpFunc<Unit, Task>[] starters)
        {
            SemaphoreSlim throttle = new SemaphoreSlim(Environment.ProcessorCount);
            List<Task> started = new List<Task>(starters.Length);
            foreach (FSharpFunc<Unit, Task> starter in starters)
            {
                await throttle.WaitAsync(token).ConfigureAwait(false);
                started.Add(RunAndRelease(starter, throttle));
            }
            await Task.WhenAll(started).ConfigureAwait(false);
        }

        private static async Task RunAndRelease(FSharpFunc<Unit, Task> starter, SemaphoreSlim throttle)
        {
            try
            {
                await starter.Invoke(null).ConfigureAwait(false);
            }
            finally
            {
                throttle.Release();
            }
        }
    }
}
