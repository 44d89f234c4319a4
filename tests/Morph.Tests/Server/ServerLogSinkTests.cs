using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Logging;
using Morph.Server.BusinessLogic.Model;
using Serilog;
using Xunit;

namespace Morph.Tests.Server;

// The server's Serilog logger (ServerLogSink.Create) writes what the server logs through Loggers into the debug log,
// with the scope, the message and, below it, the exception and its inner exceptions.
[Collection(WebConsole.SerilogLoggerCollection.Name)]
public class ServerLogSinkTests
{
    public class LineCapture : DispatchProxy
    {
        public static readonly ConcurrentQueue<string> Lines = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == nameof(Morph.Scheduler.ILogger.Log))
                Lines.Enqueue((string)args[1]);
            return null;
        }
    }

    [Fact]
    public void Logged_exception_is_written_with_its_inner_exceptions()
    {
        var previous = Log.Logger;
        try
        {
            ServerLogSink.Create(DispatchProxy.Create<Morph.Scheduler.ILogger, LineCapture>(), new LoggingSettings());
            try
            {
                throw new InvalidOperationException("Save failed", new IOException("Disk full"));
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "Saving {Name}", "settings.xml");
            }

            var line = LineCapture.Lines.Single(l => l.Contains("Saving"));
            Assert.StartsWith("<WCS> Saving settings.xml" + Environment.NewLine + "System.InvalidOperationException: Save failed", line);
            Assert.Contains(Environment.NewLine + "  System.IO.IOException: Disk full", line);
        }
        finally
        {
            Log.Logger = previous;
        }
    }
}
