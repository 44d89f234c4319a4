using System;

namespace Morph.Engine
{
    /// <summary>
    /// The session-wide disposal queue and the names the run reads the execution mode by.
    /// </summary>
    public sealed partial class RunSessionConfig
    {
        /// <summary>
        /// The disposals the actions of the session register; run when the session ends.
        /// </summary>
        internal readonly RunSessionDisposal Disposal = new RunSessionDisposal();

        /// <summary>
        /// RunSession2 reads the execution mode under this name: a stop of a Normal run (tag 0) is
        /// a forced cancellation, of an AutoRun a plain one.
        /// </summary>
        internal ExecutionMode CancellationMode => ExecutionMode;

        /// <summary>
        /// The connectors shared by every project of the run (SharedConnectorSet, under the name the Pushover sender reads).
        /// </summary>
        public Morph.CSContracts.DataConnectors.DataConnectorCollection DataSources => SharedConnectorSetValue;

        /// <summary>
        /// The connectors shared by every project of the run (SharedConnectorSet, under the name the test action runner
        /// reads through EvaluationContext.DataConnectorsLock).
        /// </summary>
        public Morph.CSContracts.DataConnectors.DataConnectorCollection Member => SharedConnectorSetValue;

        /// <summary>
        /// The shortest time limit a run takes, as the task validators check it: the run's timer
        /// (CancellationTokenSource) takes any span from zero on, and no file gives a longer minimum.
        /// </summary>
        public static TimeSpan MinimumTimeout => TimeSpan.Zero;
    }
}
