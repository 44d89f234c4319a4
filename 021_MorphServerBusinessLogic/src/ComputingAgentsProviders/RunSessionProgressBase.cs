/*
 * Lets callers report RunSessionEvent values without waiting for them to be handled. Report writes
 * each event into an unbounded channel, and a loop started in the constructor reads the events in
 * order and passes each one to the subclass's ProcessHandler.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public abstract class RunSessionProgressBase : IProgress<RunSessionEvent>
    {

        ChannelWriter<RunSessionEvent> witer;
        public void Report(RunSessionEvent value)
        {
            // TryWrite on an unbounded channel fails only once the writer has been completed.
            witer.TryWrite(value);
        }
        public RunSessionProgressBase()
        {
            var s_channel = Channel.CreateUnbounded<RunSessionEvent>();

            witer = s_channel.Writer;

            var task = new Task(async () =>
            {
                var reader = s_channel.Reader;
                while (true)
                {
                    while (reader.TryRead(out RunSessionEvent eventData))
                    {
                        // A handler exception is swallowed so that one failing event does not stop
                        // the rest from being processed.
                        try
                        {
                            await ProcessHandler(eventData);
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                    // When the queue is drained, the loop waits for more data and exits only when
                    // the channel reports that none will arrive.
                    if (await reader.WaitToReadAsync())
                        continue;
                    break;
                }
            });
            task.Start();
        }

        protected abstract Task ProcessHandler(RunSessionEvent @event);
    }
}
