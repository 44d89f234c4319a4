using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Triggers.HostedExecutors
{
    /// <summary>
    /// A service that handles the messages written to it one at a time, in the order written, on one reader loop
    /// over an unbounded channel (UnboundedQueueHelpers): Start runs the loop, WriteAsync queues a message,
    /// WhenAllProcessedAsync waits until every queued message is handled, StopAsync ends the loop.
    /// </summary>
    public abstract class UnboundedQueueBasedService<TMessage>
    {
        internal Channel<TMessage> commandChannel = Channel.CreateUnbounded<TMessage>(new UnboundedChannelOptions { SingleReader = true });
        internal int activeMessageCount;
        internal FSharpOption<TaskCompletionSource<bool>> allMessagesProcessed = FSharpOption<TaskCompletionSource<bool>>.None;
        private CancellationTokenSource loopCancellation;
        private Task loop = Task.CompletedTask;

        public abstract Task HandleAsync(TMessage message);

        public abstract void Log(string message);

        public void Start()
        {
            loopCancellation = new CancellationTokenSource();
            loop = UnboundedQueueHelpers.RunReaderLoopAsync(this, loopCancellation.Token);
        }

        public ValueTask WriteAsync(TMessage message) => UnboundedQueueHelpers.WriteAsync(this, message);

        public Task WhenAllProcessedAsync()
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            allMessagesProcessed = FSharpOption<TaskCompletionSource<bool>>.Some(source);
            if (Volatile.Read(ref activeMessageCount) == 0)
                source.TrySetResult(true);
            return source.Task;
        }

        public async Task StopAsync()
        {
            loopCancellation?.Cancel();
            await loop.ConfigureAwait(false);
        }
    }
}
