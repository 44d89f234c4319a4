/*
 * Immutable outcome of one TryAdvance call: whether the repository reached its target version,
 * whether any step ran, and what stopped it early.
 */
namespace Morph.CSContracts.Encryption.Migrations.Orchestration
{
    public sealed class MigrationAdvanceResult
    {
        private readonly bool _isUpToDate;
        private readonly bool _advancedAtLeastOnce;
        private readonly MigrationBlockedInfo? _blockedBy;

        /// <summary>
        /// The orchestrator passes true with null blockedBy when the repository is current, and
        /// false with a MigrationBlockedInfo when a step lacks capabilities.
        /// </summary>
        public MigrationAdvanceResult(bool isUpToDate, bool advancedAtLeastOnce, MigrationBlockedInfo? blockedBy)
        {
            _isUpToDate = isUpToDate;
            _advancedAtLeastOnce = advancedAtLeastOnce;
            _blockedBy = blockedBy;
        }

        public bool IsUpToDate => _isUpToDate;
        public bool AdvancedAtLeastOnce => _advancedAtLeastOnce;
        public MigrationBlockedInfo? BlockedBy => _blockedBy;
    }
}
