using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic
{
    /// <summary>
    /// Lets async loops sleep until woken: WaitAsync returns when PulseAll is called or the timeout
    /// passes. Once disposed, pending and later waits end with an OperationCanceledException.
    /// </summary>
    public sealed class AsyncMonitor : IDisposable
    {
        private readonly object _lock = new object();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private TaskCompletionSource<bool> _pulse = NewPulse();

        private static TaskCompletionSource<bool> NewPulse() =>
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public async Task WaitAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            Task pulse;
            lock (_lock)
            {
                pulse = _pulse.Task;
            }

            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposed.Token);
            var delay = Task.Delay(timeout, linked.Token);
            await Task.WhenAny(pulse, delay).ConfigureAwait(false);
            linked.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Wakes every wait in progress; waits begun later sleep again.
        /// </summary>
        public void PulseAll()
        {
            TaskCompletionSource<bool> pulse;
            lock (_lock)
            {
                pulse = _pulse;
                _pulse = NewPulse();
            }

            pulse.TrySetResult(true);
        }

        public void Dispose()
        {
            if (!_disposed.IsCancellationRequested)
            {
                _disposed.Cancel();
            }
        }
    }
}
