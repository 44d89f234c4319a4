/*
 * Runs sessions through one shared RunSessionManager on the standard thread pool. Warnings and
 * session-count changes are reported back through Progress callbacks into this class.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.Engine.RunSession;

internal static partial class SessionRunner
{
    private static readonly RunSessionManager SessionManager;
    private static ObjectEventHandler<Warning> warningOccured;

    static SessionRunner()
    {
        // Built once when the class is first used. Each Progress object captures the
        // synchronization context that is current when it is created, so the callbacks are posted
        // there.
        SessionManager = new RunSessionManager(
            RunSessionManagerMode.StandardThreadPool,
            FSharpOption<IProgress<WarningOccuredEventArgs>>.Some(
                new Progress<WarningOccuredEventArgs>(OnWarningOccured)),
            FSharpOption<IProgress<SessionCountChangedEventArgs>>.Some(
                new Progress<SessionCountChangedEventArgs>(OnSessionCountChanged)));
    }

    /// <summary>
    /// Awaits the shared manager and returns the state the session finished in.
    /// </summary>
    public static async Task<RunSessionState> RunAsync(RunSession session)
    {
        return await SessionManager.RunAsync(session);
    }
}
