/*
 * Passes commands through a channel to a reader loop and tracks how many are still pending.
 * WriteAsync counts a command in before queuing it. RunReaderLoopAsync hands each read command to
 * HandleAsync, then SignalIfAllProcessed counts it out. Whenever the pending count drops to zero,
 * the optional allMessagesProcessed task is completed.
 */
namespace App.Connectors
{
    using Microsoft.FSharp.Core;

    internal static class UnboundedQueueHelpers
    {
        internal static void SignalIfAllProcessed<TMessage>(Morph.Server.FSLogic.Triggers.HostedExecutors.UnboundedQueueBasedService<TMessage> @this, Microsoft.FSharp.Core.Unit unitVar)
        {
            // Interlocked keeps the count exact across writers and the reader; two writes then two
            // handled commands go 0, 2, 1, 0, and only the last decrement signals.
            if (System.Threading.Interlocked.Decrement(ref @this.activeMessageCount) == 0)
            {
                Microsoft.FSharp.Core.FSharpOption<System.Threading.Tasks.TaskCompletionSource<bool>> fSharpOption = @this.allMessagesProcessed;
                // A null FSharpOption is None, so with no waiter registered nothing is signalled.
                if (fSharpOption == null)
                {
                }
                else
                {
                    Microsoft.FSharp.Core.FSharpOption<System.Threading.Tasks.TaskCompletionSource<bool>> opt = fSharpOption;
                    System.Threading.Tasks.TaskCompletionSource<bool> value = opt.Value;
                    // TrySetResult means reaching zero again after the task has completed is
                    // ignored rather than throwing.
                    bool flag = value.TrySetResult(true);
                    return;
                }
                return;
            }
        }

        internal static async System.Threading.Tasks.Task RunReaderLoopAsync<TMessage>(Morph.Server.FSLogic.Triggers.HostedExecutors.UnboundedQueueBasedService<TMessage> @this, System.Threading.CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    TMessage command = await @this.commandChannel.Reader.ReadAsync(ct);
                    try
                    {
                        try
                        {
                            // Handler exceptions are swallowed, so one failing command neither
                            // ends the loop nor skips the decrement below.
                            await @this.HandleAsync(command);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    finally
                    {
                        SignalIfAllProcessed<TMessage>(@this, null);
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                // Cancelling ct makes ReadAsync throw, which ends the loop with only a log line.
                @this.Log("Operation was canceled.");
            }
            catch (System.Exception exn0)
            {
                @this.Log($"An error occurred: {exn0.Message}");
            }
        }

        internal static async System.Threading.Tasks.ValueTask WriteAsync<TMessage>(Morph.Server.FSLogic.Triggers.HostedExecutors.UnboundedQueueBasedService<TMessage> @this, TMessage command)
        {
            // Counted before writing, so a waiter cannot see zero while this command sits unread
            // in the channel.
            System.Threading.Interlocked.Increment(ref @this.activeMessageCount);
            System.Threading.Channels.ChannelWriter<TMessage> commandChannel = @this.commandChannel.Writer;
            // A default token, so this write cannot be cancelled.
            System.Threading.CancellationToken ct = new System.Threading.CancellationToken();
            await commandChannel.WriteAsync(command, ct).ConfigureAwait(false);
        }
    }
}
