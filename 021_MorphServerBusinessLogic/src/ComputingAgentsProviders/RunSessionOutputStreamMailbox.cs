/*
 * Passes one output stream from a producer to a consumer and lets the producer wait until the
 * consumer has finished with it. The producer calls SetOutputStream, or SetDropped to fail the
 * handoff. The consumer awaits GetOutputStream, and disposing the returned container releases a
 * semaphore so that WaitConsumption can return. Dispose removes this mailbox's id from the shared
 * output stream storage.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class RunSessionOutputStreamMailbox : IOutputDataStorageMailboxStreamReader, IDisposable
    {
        IRunSessionOutputStreamsStorage? _sessionOutputStreamsStorage;

        TaskCompletionSource<Stream> OutputStream { get; } = new TaskCompletionSource<Stream>();

        /// <summary>
        /// Starts at zero with a maximum of one, so WaitConsumption blocks until the first release;
        /// a second release throws SemaphoreFullException.
        /// </summary>
        SemaphoreSlim _consumed = new SemaphoreSlim(0, 1);

        public string OutputStreamId { get; }

        public RunSessionOutputStreamMailbox(string outputStreamId, IRunSessionOutputStreamsStorage sessionOutputStreamsStorage)
        {
            _sessionOutputStreamsStorage = sessionOutputStreamsStorage;
            OutputStreamId = outputStreamId ?? throw new ArgumentNullException(nameof(outputStreamId));
        }

        public async Task<DisposableContainer<Stream>> GetOutputStream(CancellationToken cancellationToken)
        {
            // Cancelling cancels the shared task source, so later callers also see a cancelled
            // task. The registration is disposed once the await finishes.
            using (var _ = cancellationToken.Register(() => this.OutputStream.TrySetCanceled()))
                return new DisposableContainer<Stream>(await this.OutputStream.Task, _ => { this.SetConsumed(); });
        }

        public void SetOutputStream(Stream stream)
        {
            // Only the first of SetOutputStream, SetDropped or cancellation takes effect; later
            // calls are ignored.
            this.OutputStream.TrySetResult(stream);
        }

        public void SetDropped(string reason)
        {
            this.OutputStream.TrySetException(new Exception(reason));
        }

        public async Task WaitConsumption(CancellationToken cancellationToken)
        {
            await this._consumed.WaitAsync(cancellationToken).ConfigureAwait(false);
        }

        void SetConsumed()
        {
            _consumed.Release();
        }

        public void Dispose()
        {
            // Errors are swallowed, and clearing the storage reference makes a repeated Dispose
            // skip the removal.
            try {
                _sessionOutputStreamsStorage?.TryRemove(this.OutputStreamId);
                _consumed?.Dispose();
                _sessionOutputStreamsStorage = null;
            }
            catch (Exception) {
            }
        }
    }
}
