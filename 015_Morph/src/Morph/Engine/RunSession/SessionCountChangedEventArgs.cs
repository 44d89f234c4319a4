using System;

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// Notification data for a change in the run session count.
    /// </summary>
    [Serializable]
    public class SessionCountChangedEventArgs
    {
        /// <summary>
        /// Set within the assembly; consumers read it through RunSessionCount.
        /// </summary>
        internal int SessionCountValue; 

        /// <summary>
        /// The number of run sessions.
        /// </summary>
        public int RunSessionCount => SessionCountValue;
    }
}
