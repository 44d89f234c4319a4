#region Using Directives

using Microsoft.Extensions.DependencyInjection;

using Morph.Agent.Interfaces;
using Morph.Server.BusinessLogic.Services;

using Serilog.Events;
using Serilog.Parsing;

#endregion

namespace Morph.Agent;

/// <summary>
/// Contains a handler for fatal exceptions occurring during execution of the worker.
/// </summary>
public static class WorkerUnhandledExceptionHandler
{
    /// <summary>
    /// This stays null until SetServiceProvider is called. Crashes before that point are written
    /// only to the event log.
    /// </summary>
    public static IServiceProvider? ServiceProvider { get; private set; }

    /// <summary>
    /// Last line of defence: This handler gets invoked on a global exception if none of the inherent error-handling mechanisms caught the issue
    /// This prevents processes from dying quietly.
    /// The handler attempts to write to the Windows Event Log and to report the exception through the log event reporting service
    /// </summary>
    /// <param name="sender">The object where the initial handler is registered.</param>
    /// <param name="e">The unhandled exception.</param>
    public static void Worker_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        try
        {
            // A non-Exception object here makes the cast throw. The outer catch swallows that, so
            // nothing is recorded.
            Exception? exception = (Exception)e.ExceptionObject;
            // The event log is written first because it does not depend on the container or the
            // network. It is still recorded if server reporting fails or hangs.
            WriteToEventLog(exception);
            ReportViaWCFDirect(exception);
        }
        catch (Exception)
        {
            // we catch all exceptions here because we got here because something already went wrong
            // we are the last line of defence. if we fail, we fail. Hopefully someone notices
        }
    }

    private static void ReportViaWCFDirect(Exception exception)
    {
        try
        {
            // If the container is not available yet, server reporting is skipped.
            if (ServiceProvider == null)
                return;
            LogEvent logEvent = new LogEvent(DateTimeOffset.Now, LogEventLevel.Fatal, exception,
                new MessageTemplate(@"Worker Fatal UnhandledException", new[] { new TextToken(@"Worker Fatal UnhandledException") }),
                new[] { new Serilog.Events.LogEventProperty(@"ctx", new Serilog.Events.ScalarValue(@"AGNT")) });
            // The handler is synchronous and the process may terminate once it returns, so the
            // report is awaited by blocking.
            ServiceProvider.GetRequiredService<IAgentLogEventReportingService>().
                    Report(logEvent).GetAwaiter().GetResult(); //There is no builing-in async support for handling unhandled exceptions in async code
        }
        catch (Exception)
        {
            // we catch all exceptions here because we got here because something already went wrong
            // we are the last line of defence. if we fail, we fail. Hopefully someone notices
        }
    }

    private static void WriteToEventLog(Exception exception)
    {
        try
        {
            // The Windows Event Log exists only on Windows. On other systems this step does
            // nothing.
            if (OperatingSystem.IsWindows())
            {
                WindowsEventLogger? logger = new WindowsEventLogger();
                logger.WriteException(exception, new[] { "TordaNix Worker Unhandled Exception" });
            }
        }
        catch (Exception)
        {

            // we catch all exceptions here because we got here because something already went wrong
            // we are the last line of defence. if we fail, we fail. Hopefully someone notices
        }
    }

    /// <summary>
    /// Call this once the container is built so that fatal crashes can also be reported to the
    /// server.
    /// </summary>
    public static void SetServiceProvider(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }
}
