/*
 * Decouples Serilog emission from delivery. Emit puts events in a bounded channel and returns at
 * once, and one background loop, started by the constructor, passes each event in order to the
 * subclass's ProcessHandler and retries on failure. When the channel is full, the oldest queued
 * event is discarded to make room.
 */
using System.Threading.Channels;
using Morph.CSContracts.Logging;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;

namespace Morph.Server.BusinessLogic.Logging;

public abstract class QueuedSinkBase : ILogEventSink
{
    private readonly Channel<LogEvent> _sChannel;
    private readonly ChannelWriter<LogEvent> _writer;
    
    public void Emit(LogEvent logEvent)
    {
        // With DropOldest this write does not block and succeeds even when the channel is full;
        // the result is ignored.
        _writer.TryWrite(logEvent);
    }

    protected QueuedSinkBase(int capacity = 10000)
    {
        _sChannel = Channel.CreateBounded<LogEvent>(new BoundedChannelOptions(capacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            AllowSynchronousContinuations = false,
            SingleReader = true,
            SingleWriter = false
        });
        _writer = _sChannel.Writer;
        new Task(Action).Start();
    }

    protected abstract Task ProcessHandler(LogEvent logEvent);
    
    private async void Action()
    {
        var reader = _sChannel.Reader;
        // Events logged from inside this loop carry this property on the ambient context for as
        // long as the loop runs.
        using (LogContext.PushProperty("options-channel-wcf-no-log-policy", null))
        while (true)
        {
            while (reader.TryRead(out var item))
            {
                // Up to 200 attempts, with 100 ms between them: about 199 × 100 ms ≈ 20 s before
                // the error is logged and the event dropped, while later events wait.
                for (var nthRetry = 0; nthRetry < 200; nthRetry++)
                {
                    try
                    {
                        await ProcessHandler(item);
                        break;
                    }
                    catch (Exception ex)
                    {
                        if(nthRetry == 199)
                            Morph.CSContracts.Logging.Loggers.Wcf.Error(ex, "WCF logging failed after {nthRetry} retries", nthRetry);
                        else
                            await Task.Delay(100);
                    }
                }
            }

            // Nothing here completes the writer, so the loop waits here between bursts and never
            // exits by this route.
            if (await reader.WaitToReadAsync() == false)
                break;
        }
    }
    
}
