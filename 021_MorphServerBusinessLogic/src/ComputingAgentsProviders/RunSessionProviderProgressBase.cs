/*
 * Applies the same queued-progress pattern to RunSessionProviderEvent. Report enqueues each event
 * into an unbounded channel, and a loop started at construction feeds the events one at a time, in
 * arrival order, to the abstract ProcessHandler.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public abstract class RunSessionProviderProgressBase : IProgress<RunSessionProviderEvent>
    {

        ChannelWriter<RunSessionProviderEvent> witer;
        public void Report(RunSessionProviderEvent value)
        {
            witer.TryWrite(value);
        }
        public RunSessionProviderProgressBase()
        {
            var s_channel = Channel.CreateUnbounded<RunSessionProviderEvent>();

            witer = s_channel.Writer;

            var task = new Task(async () =>
            {
                var reader = s_channel.Reader;
                while (true)
                {
                    // Events are handled strictly one after another, because the next event is
                    // read only after the previous handler's task finishes; any exception a
                    // handler throws is ignored.
                    while (reader.TryRead(out RunSessionProviderEvent eventData))
                    {
                        try
                        {
                            await ProcessHandler(eventData);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // WaitToReadAsync returns false once the writer has been completed, and that
                    // ends the loop.
                    if (await reader.WaitToReadAsync())
                        continue;
                    break;
                }
            });
            task.Start();
        }

        protected abstract Task ProcessHandler(RunSessionProviderEvent @event);
    }
}
