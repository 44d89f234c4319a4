namespace Morph.Engine.RunSession {
    using Microsoft.FSharp.Core;
    using System;
    using System.Linq;

    public partial class RunSessionManager {
        /// <summary>
        /// The running session of this id (one that a thread has taken and that has not ended), or
        /// None.
        /// </summary>
        public FSharpOption<RunSession> TryGetById(Guid runSessionId) {
            RunSession found = GetActiveSessions().FirstOrDefault(session => session.ID == runSessionId);
            return found == null ? FSharpOption<RunSession>.None : FSharpOption<RunSession>.Some(found);
        }
    }
}
