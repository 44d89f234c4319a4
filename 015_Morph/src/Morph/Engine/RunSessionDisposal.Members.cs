using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Morph.Engine
{
    /// <summary>
    /// The constructor and the registration of the disposal queue (ActionRunner.DisposalRegistrar
    /// hands each action's disposal here).
    /// </summary>
    public partial class RunSessionDisposal
    {
        public RunSessionDisposal()
        {
            PendingActions = new ConcurrentQueue<ActionDisposal>();
            ActiveObjects = new HashSet<object>();
            SyncRoot = new object();
        }

        /// <summary>
        /// Queues a disposal. One with a unique key is queued once: a later registration under a
        /// key already queued is dropped.
        /// </summary>
        public void Add(ActionDisposal disposal)
        {
            lock (SyncRoot)
            {
                if (disposal.UniqueKey != null && !ActiveObjects.Add(disposal.UniqueKey.Value))
                {
                    return;
                }
                PendingActions.Enqueue(disposal);
            }
        }
    }
}
