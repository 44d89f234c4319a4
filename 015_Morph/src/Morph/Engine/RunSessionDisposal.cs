using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.CSContracts.Errors;
using Morph.Engine.RunSession;

namespace Morph.Engine
{
    /// <summary>
    /// Class that provides a run session dispose method that can be called by parallel workers and is not re-entrant.
    /// </summary>
    [Serializable]
    public partial class RunSessionDisposal
    {
        /// <summary>
        /// Cross-thread concurrent disposal queue for external actions that are registered for a run.
        /// </summary>
        internal ConcurrentQueue<ActionDisposal> PendingActions;

        /// <summary>
        /// Set of external runtime objects that have already been queued for disposal.
        /// </summary>
        internal HashSet<object> ActiveObjects;

        /// <summary>
        /// Cross-thread dispose lock.
        /// </summary>
        internal object SyncRoot;

        /// <summary>
        /// Starts the disposal work as a task; errors raised while disposing come back in the
        /// resulting array rather than being thrown.
        /// </summary>
        public Task<Error[]> Dispose(RunSessionState state)
        {
            // The thunk receives this instance, so its pending queue, object set and lock are
            // shared by every caller disposing the same session.
            return Ply.TplPrimitives.runAsTask<Error[]>(new RunSessionThunks.RunSessionErrorsThunk(this, state));
        }
    }
}
