using System;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// The actions journal changed where it writes (to an external database, back to the internal one while it
    /// retries, or to its fallback). The server raises these by itself; no user stands behind them.
    /// </summary>
    [Serializable]
    public abstract class JournalStateChangedEvent : SystemEventBase
    {
        protected JournalStateChangedEvent()
        {
        }
    }
}
