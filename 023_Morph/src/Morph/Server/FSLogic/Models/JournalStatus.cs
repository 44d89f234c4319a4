using System;
using System.Runtime.ExceptionServices;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The state of the actions journal as the administration page shows it: the errors that keep
    /// the external and the internal journal database from working, and whether a retry of the
    /// external journal is allowed now.
    /// </summary>
    [Serializable]
    public sealed class JournalStatus
    {
        internal ExceptionDispatchInfo[] externalJournalErrors;
        internal ExceptionDispatchInfo[] internalJournalErrors;
        internal bool canRetry;

        public JournalStatus(ExceptionDispatchInfo[] externalJournalErrors, ExceptionDispatchInfo[] internalJournalErrors, bool canRetry)
        {
            this.externalJournalErrors = externalJournalErrors;
            this.internalJournalErrors = internalJournalErrors;
            this.canRetry = canRetry;
        }

        public ExceptionDispatchInfo[] ExternalJournalErrors => externalJournalErrors;
        public ExceptionDispatchInfo[] InternalJournalErrors => internalJournalErrors;
        public bool CanRetry => canRetry;
    }
}
