namespace Morph.Engine.RunSession {
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The manager's start and its list of running sessions: a session is in the list from the
    /// moment a thread takes it until it ends, and each change of the count is reported.
    /// </summary>
    public partial class RunSessionManager {
        public RunSessionManager()
            : this(RunSessionManagerMode.StandardThreadPool, null, null) {
        }

        public RunSessionManager(IProgress<WarningOccuredEventArgs> warningProgress, IProgress<SessionCountChangedEventArgs> countProgress)
            : this(RunSessionManagerMode.StandardThreadPool,
                  warningProgress == null ? null : FSharpOption<IProgress<WarningOccuredEventArgs>>.Some(warningProgress),
                  countProgress == null ? null : FSharpOption<IProgress<SessionCountChangedEventArgs>>.Some(countProgress)) {
        }

        /// <summary>
        /// StandardThreadPool runs the sessions on the default scheduler; SeparateThreadPool on a
        /// pool of its own with one thread per processor.
        /// </summary>
        public RunSessionManager(RunSessionManagerMode mode, FSharpOption<IProgress<WarningOccuredEventArgs>> warningProgress, FSharpOption<IProgress<SessionCountChangedEventArgs>> countProgress) {
            this.warningProgress = warningProgress;
            this.countProgress = countProgress;
            syncRoot = new Object();
            process = Process.GetCurrentProcess();
            sessions = new Collection<RunSession>();
            cancellationSource = new CancellationTokenSource();
            cancellationToken = cancellationSource.Token;
            taskScheduler = mode.IsSeparateThreadPool
                ? new SmartThreadPoolTaskScheduler(Environment.ProcessorCount)
                : TaskScheduler.Default;
        }

        /// <summary>The number of sessions running now (the desktop asks before it starts or closes).</summary>
        public int ActiveSessionsCount {
            get {
                lock (syncRoot) {
                    return sessions.Count;
                }
            }
        }

        internal RunSession[] GetActiveSessions() {
            lock (syncRoot) {
                var active = new RunSession[sessions.Count];
                sessions.CopyTo(active, 0);
                return active;
            }
        }

        internal void AddSession(RunSession runSession) {
            int count;
            lock (syncRoot) {
                sessions.Add(runSession);
                count = sessions.Count;
            }
            ReportCount(count);
        }

        internal void RemoveSession(RunSession runSession) {
            int count;
            lock (syncRoot) {
                sessions.Remove(runSession);
                count = sessions.Count;
            }
            ReportCount(count);
        }

        internal void ReportCount(int count) {
            if (countProgress != null)
                countProgress.Value.Report(new SessionCountChangedEventArgs { SessionCountValue = count });
        }
    }
}

namespace RunnerHost {
    using System.Threading.Tasks;
    using Morph.Engine.RunSession;

    /// <summary>
    /// The work the manager queues for one session: the session is listed while it runs and
    /// taken off the list however it ends.
    /// </summary>
    internal sealed class SessionRunner {
        internal readonly RunSessionManager Manager;
        internal readonly RunSession Session;

        internal SessionRunner(RunSessionManager manager, RunSession session) {
            Manager = manager;
            Session = session;
        }

        internal async Task<RunSessionState> RunListedAsync() {
            Manager.AddSession(Session);
            try {
                return await Session.RunAsync();
            }
            finally {
                Manager.RemoveSession(Session);
            }
        }
    }
}
