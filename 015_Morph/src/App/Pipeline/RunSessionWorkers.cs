/*
 * Pairs a run-session manager with one session so that the run can be started later through a
 * parameterless call.
 */
using System;
using Morph.Engine.RunSession;

namespace App.Pipeline
{
    internal static class RunSessionWorkers
    {
        [Serializable]
        internal sealed class RunSessionWorker
        {
            public RunSessionManager @this;
            public RunSession runSession;

            public RunSessionWorker(RunSessionManager manager, RunSession runSession)
            {
                this.@this = manager;
                this.runSession = runSession;
            }

            /// <summary>
            /// Runs the stored session on the stored manager.
            /// </summary>
            internal void Execute()
            {
                this.@this.Run(runSession);
            }
        }
    }
}
