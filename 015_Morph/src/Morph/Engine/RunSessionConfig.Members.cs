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
    }
}
