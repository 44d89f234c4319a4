using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What a trigger reports of its work (an F# record): when it last fired and last ran, its last error, the text
    /// of its next run and whether it keeps a state.
    /// </summary>
    [Serializable]
    public sealed class TriggerMetrics : IEquatable<TriggerMetrics>
    {
        internal FSharpOption<DateTime> lastTriggeredUtc;

        internal FSharpOption<DateTime> lastExecutionUtc;

        internal FSharpOption<string> lastErrorMessage;

        internal FSharpOption<string> nextExecutionUtcStr;

        internal bool hasState;

        public TriggerMetrics(
            FSharpOption<DateTime> lastTriggeredUtc,
            FSharpOption<DateTime> lastExecutionUtc,
            FSharpOption<string> lastErrorMessage,
            FSharpOption<string> nextExecutionUtcStr,
            bool hasState)
        {
            this.lastTriggeredUtc = lastTriggeredUtc;
            this.lastExecutionUtc = lastExecutionUtc;
            this.lastErrorMessage = lastErrorMessage;
            this.nextExecutionUtcStr = nextExecutionUtcStr;
            this.hasState = hasState;
        }

        public FSharpOption<DateTime> LastTriggeredUtc => this.lastTriggeredUtc;

        public FSharpOption<DateTime> LastExecutionUtc => this.lastExecutionUtc;

        public FSharpOption<string> LastErrorMessage => this.lastErrorMessage;

        public FSharpOption<string> NextExecutionUtcStr => this.nextExecutionUtcStr;

        public bool HasState => this.hasState;

        public bool Equals(TriggerMetrics other) =>
            other is not null && Equals(this.lastTriggeredUtc, other.lastTriggeredUtc) && Equals(this.lastExecutionUtc, other.lastExecutionUtc) && Equals(this.lastErrorMessage, other.lastErrorMessage)
            && Equals(this.nextExecutionUtcStr, other.nextExecutionUtcStr) && this.hasState == other.hasState;

        public override bool Equals(object obj) => this.Equals(obj as TriggerMetrics);

        public override int GetHashCode() => HashCode.Combine(this.lastTriggeredUtc, this.lastExecutionUtc, this.lastErrorMessage, this.nextExecutionUtcStr, this.hasState);
    }
}
