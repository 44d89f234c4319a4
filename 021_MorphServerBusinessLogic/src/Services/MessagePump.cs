using Morph.CSContracts.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Background pump that dispatches queued messages to handlers registered for their exact
    /// runtime type. It is configured fluently: Bounded or Unbounded picks the channel,
    /// EnsureLaunched or AllowEnqueueWithoutLaunch decides whether enqueuing before LaunchAsync
    /// throws, HandleWith adds handlers, and Build returns the pump. LaunchAsync starts a single
    /// loop that reads one message at a time and awaits its handler, so handlers never run
    /// concurrently. ShutdownGracefullyAsync queues a shutdown marker behind pending messages and
    /// arms a one-second cancel. Dispose cancels at once and closes the writer.
    /// </summary>
    public class MessagePump<TMessage> : IDisposable, IMessagePumpHandlerBuilder<TMessage>, IMessagePumpConcurrencyBuilder<TMessage>
    {
        /// <summary>
        /// After this delay _shutdownToken cancels during a graceful shutdown, ending the loop even
        /// if the marker is not yet reached.
        /// </summary>
        private readonly TimeSpan _shutdownTimeout = TimeSpan.FromSeconds(1);
        private readonly CancellationTokenSource _shutdownToken = new CancellationTokenSource();
        /// <summary>
        /// Defaults to true, so unless AllowEnqueueWithoutLaunch is chosen, enqueuing before launch
        /// throws.
        /// </summary>
        private bool _requireLaunch = true;

        /// <summary>
        /// Lookup uses the exact runtime type, so a message of a derived type finds no handler
        /// unless that type is registered itself.
        /// </summary>
        private readonly Dictionary<Type, Func<object, CancellationToken, ValueTask>> _handlers
            = new Dictionary<Type, Func<object, CancellationToken, ValueTask>>();
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// The element type is object so the private Shutdown marker can travel through the same
        /// channel as TMessage values.
        /// </summary>
        private readonly Channel<object> _messages;
        private bool _disposed;
        private Task _pumpTask;
        public delegate ValueTask MessageHandler<in TMessageType>(TMessageType message, CancellationToken token);

        protected MessagePump(BoundedChannelOptions options)
        {
            _messages = Channel.CreateBounded<object>(options);
        }

        protected MessagePump()
        {
            _messages = Channel.CreateUnbounded<object>();
        }
        public static IMessagePumpConcurrencyBuilder<TMessage> Bounded(BoundedChannelOptions options) => new MessagePump<TMessage>(options);
        public static IMessagePumpConcurrencyBuilder<TMessage> Unbounded() => new MessagePump<TMessage>();

        IMessagePumpHandlerBuilder<TMessage> IMessagePumpConcurrencyBuilder<TMessage>.EnsureLaunched()
        {
            _requireLaunch = true;
            return this;
        }

        IMessagePumpHandlerBuilder<TMessage> IMessagePumpConcurrencyBuilder<TMessage>.AllowEnqueueWithoutLaunch()
        {
            _requireLaunch = false;
            return this;
        }

        IMessagePumpHandlerBuilder<TMessage> IMessagePumpHandlerBuilder<TMessage>.HandleWith<TMessageType>(
            MessageHandler<TMessageType> handler)
        {
            // Registering the same type again replaces the earlier handler.
            _handlers[typeof(TMessageType)] = async (message, ct) => await handler((TMessageType)message, ct);
            return this;
        }

        public MessagePump<TMessage> Build() => this;

        #region Internal

        public async ValueTask<bool> LaunchAsync(CancellationToken token)
        {
            // The unlocked check is a fast path; the re-check under the semaphore ensures
            // concurrent callers start only one loop, and later calls return false.
            if (_pumpTask != null)
            {
                return false;
            }

            await _lock.WaitAsync(token);
            try
            {
                if (_pumpTask != null)
                {
                    return false;
                }

                _pumpTask = LaunchInternal(token);
                return true;
            }
            finally
            {
                _lock.Release();
            }
        }

        private Task LaunchInternal(CancellationToken launchCancellation)
        {
            // The launch token only affects whether Task.Run starts the work; once running, the
            // loop watches only _shutdownToken.
            using var cancellation = CancellationTokenSource
                .CreateLinkedTokenSource(_shutdownToken.Token, launchCancellation);
            // wrap with new task to detach execution from the caller context (user thread)
            return Task.Run(
                async () =>
                {
                    // The loop ends when _shutdownToken is cancelled or a Shutdown marker is read.
                    while (!_shutdownToken.Token.IsCancellationRequested)
                    {
                        try
                        {
                            // A cancelled read throws OperationCanceledException, which is
                            // swallowed below; the while condition then exits.
                            ValueTask<object> reading = _messages.Reader.ReadAsync(_shutdownToken.Token);
                            var message = await reading;

                            if (message is TMessage content)
                            {
                                var type = content.GetType();
                                if (!_handlers.TryGetValue(type, out var handler))
                                {
                                    // A missing handler is thrown here and logged below, so the
                                    // message is lost but the loop continues.
                                    throw new InvalidOperationException($"No handler for message type {type}");
                                }
                                await handler(content, _shutdownToken.Token);
                            }
                            else if (message is InternalServiceRequest.Shutdown)
                            {
                                break;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("request", "Unknown request type");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged, and the pump moves on to the next
                            // message.
                            Loggers.WebConsole.Warning(ex, "Pump subscription job failed");
                        }
                    }
                },
                cancellation.Token);
        }

        public async ValueTask EnqueueAsync(TMessage message)
        {
            // After Dispose the message is dropped silently rather than written to the completed
            // channel.
            if (_disposed)
            {
                return;
            }
            MaybeEnsureInitialized();
            // On a bounded channel this can wait for room, depending on the channel's full mode.
            await _messages.Writer.WriteAsync(message);
        }

        public bool TryEnqueue(TMessage message)
        {
            if (_disposed)
            {
                return false;
            }
            MaybeEnsureInitialized();
            // May return false when a bounded channel has no room, depending on its full mode.
            return _messages.Writer.TryWrite(message);
        }

        private void MaybeEnsureInitialized()
        {
            // Passes whenever AllowEnqueueWithoutLaunch was chosen or LaunchAsync has already run.
            if (_requireLaunch && _pumpTask == null)
            {
                throw new InvalidOperationException("Pump should be launched before enqueuing messages");
            }
        }
        #endregion

        public async ValueTask ShutdownGracefullyAsync(CancellationToken token)
        {
            MaybeEnsureInitialized();
            
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_shutdownToken.Token, token);
            
            // we prefer classic shutdown signaling to cancellation token 
            // to let receiver handle its shutdown process and decide for itself about flushing remains and so on
            
            // schedule graceful shutdown
            _shutdownToken.CancelAfter(_shutdownTimeout);
            // The marker queues behind earlier messages so they are handled first. If they take
            // longer than the one-second timeout, the loop stops by cancellation and the rest stay
            // unread.
            await _messages.Writer.WriteAsync(new InternalServiceRequest.Shutdown(), cancellation.Token);
            // Task.Delay(-1) waits only for cancellation. Because _shutdownToken is linked and
            // cancels after one second, this await returns within about a second even if the loop
            // is still running.
            var completed = await Task.WhenAny(_pumpTask, Task.Delay(-1, cancellation.Token));

            // A cancelled delay is returned by WhenAny without throwing, so a slow shutdown only
            // logs a warning.
            if (completed != _pumpTask)
            {
                Loggers.WebConsole.Warning("Pump failed to shut down properly");
            }
        }

        /// <summary>
        /// A private marker type keeps shutdown requests separate from caller messages.
        /// </summary>
        private class InternalServiceRequest
        {
            public class Shutdown : InternalServiceRequest
            {
            }
        }

        /// <summary>
        /// Idempotent. Unlike graceful shutdown it does not drain: it cancels the loop at once and
        /// completes the writer, so later writes fail.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _shutdownToken.Cancel();
            _messages.Writer.Complete();
        }
    }

}
