using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;

namespace App.Connectors
{
    internal static partial class AwaitableEventHelpers
    {
        internal sealed partial class AwaitEventContinuation<TEvent>
        {
            /// <summary>
            /// Runs when the awaited handling of the message has finished: its failure is rethrown, and a command whose
            /// handling set no result gets the "Result not set" exception (SetUnsetResultException).
            /// </summary>
            public override Ply.Ply<Unit> Invoke(Unit unitVar)
            {
                this.Awaiter.GetResult();
                return SetUnsetResultException(this.message, unitVar);
            }
        }
    }
}
