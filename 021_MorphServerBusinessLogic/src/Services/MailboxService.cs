using System;
using System.Threading.Tasks;
using System.Threading.Channels;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Single-consumer mailbox over a channel, which is unbounded unless CreateChannel is
    /// overridden. Producers write with Enqueue or EnqueueAsync, and events stay buffered until
    /// SetConsumer installs the first consumer and starts a background loop. The loop awaits
    /// HandleAsync for one item at a time, so events are handled in order and never overlap. A
    /// handler failure goes to HandleException. Failures there or in the loop itself are logged
    /// through the event bus pipe. Complete closes the writer, and the loop ends once the channel
    /// is drained.
    /// </summary>
    public abstract class MailboxServiceBase<TEvent> : IMailboxServiceBase<TEvent>
    {
        private readonly IEventBusPipe<MailboxServiceBase<TEvent>> _eventBusPipe;
        protected ChannelWriter<TEvent> _witer;
        protected Channel<TEvent> s_channel;
        private ICanConsumeAsync<TEvent> _consumer;

        protected MailboxServiceBase(IEventBusPipe<MailboxServiceBase<TEvent>> eventBusPipe)
        {
            _eventBusPipe = eventBusPipe;
            // CreateChannel runs from this constructor, so an override executes before any derived
            // constructor body and cannot rely on derived fields.
            s_channel = CreateChannel();
            _witer = s_channel.Writer;
        }

        protected virtual Channel<TEvent> CreateChannel()
        {
            return Channel.CreateUnbounded<TEvent>();
        }

        private object _lock = new object();
        public void SetConsumer(ICanConsumeAsync<TEvent> consumer)
        {
            lock (_lock)
            {
                // Only the first consumer is kept; later calls are ignored, and the lock keeps a
                // second loop from starting.
                if (_consumer == null)
                {
                    _consumer = consumer;
                    // Action is async void, so the returned task does not track the loop; nothing
                    // awaits it.
                    Task.Factory.StartNew(Action);
                }
            }
        }

        private async void Action()
        {
            try
            {
                var reader = s_channel.Reader;

                // WaitToReadAsync returns false once the writer is completed and no items remain,
                // which ends the loop.
                while (await reader.WaitToReadAsync().ConfigureAwait(false))
                {
                    while (reader.TryRead(out var item))
                    {
                        try
                        {
                            await _consumer.HandleAsync(item)
                                .ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                await _consumer.HandleException(item, e).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                _eventBusPipe.LogException(ex, "Unhandled error in eventhandler exception block");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _eventBusPipe.LogException(e, "Exception in MailboxServiceBase global loop");
            }
        }

        public void Enqueue(TEvent @event)
        {
            // On an unbounded channel TryWrite fails only after Complete, and the result is
            // ignored, so events written after Complete are dropped.
            _witer.TryWrite(@event);
        }

        public async Task EnqueueAsync(TEvent @event)
        {
            await _witer.WriteAsync(@event).ConfigureAwait(false);
        }

        public void Complete()
        {
            _witer.Complete();
        }
    }

    /// <summary>
    /// Concrete mailbox with no extra behaviour, exposed through IMailboxQueue.
    /// </summary>
    public class MailboxServiceGeneric<T>
        : MailboxServiceBase<T>, IMailboxQueue<T>
    {
        public MailboxServiceGeneric(IEventBusPipe<MailboxServiceBase<T>> eventBusPipe)
            : base(eventBusPipe)
        {
        }
    }
}
