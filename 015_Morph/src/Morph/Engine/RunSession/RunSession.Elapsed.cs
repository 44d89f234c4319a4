using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine.RunSession
{
    public partial class RunSession
    {
        /// <summary>
        /// How long the run has taken: from its start to its end, or to now while it runs; None before it starts.
        /// </summary>
        public FSharpOption<TimeSpan> Elapsed
            => StartedAt == null ? FSharpOption<TimeSpan>.None
                : FSharpOption<TimeSpan>.Some((FinishedAt == null ? DateTime.Now : FinishedAt.Value) - StartedAt.Value);
    }
}
