namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    /// <summary>
    /// When the orchestrator should re-read the record crypto-state version.
    /// </summary>
    public enum ReadBarrier
    {
        /// <summary>
        /// No barrier before or after the initialize action.
        /// </summary>
        None,

        /// <summary>
        /// Refresh the container before initialize (and use the refreshed record for that step).
        /// </summary>
        Soft,

        /// <summary>
        /// Refresh before initialize and again after initialize completes.
        /// </summary>
        Hard
    }
}
