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
        internal FSharpOption<DateTime> foq;

        internal FSharpOption<DateTime> fos;

        internal FSharpOption<string> fot;

        internal FSharpOption<string> fou;

        internal bool fov;

        public TriggerMetrics(
            FSharpOption<DateTime> lastTriggeredUtc,
            FSharpOption<DateTime> lastExecutionUtc,
            FSharpOption<string> lastErrorMessage,
            FSharpOption<string> nextExecutionUtcStr,
            bool hasState)
        {
            this.foq = lastTriggeredUtc;
            this.fos = lastExecutionUtc;
            this.fot = lastErrorMessage;
            this.fou = nextExecutionUtcStr;
            this.fov = hasState;
        }

        public FSharpOption<DateTime> LastTriggeredUtc => this.foq;

        public FSharpOption<DateTime> LastExecutionUtc => this.fos;

        public FSharpOption<string> LastErrorMessage => this.fot;

        public FSharpOption<string> NextExecutionUtcStr => this.fou;

        public bool HasState => this.fov;

        public bool Equals(TriggerMetrics other) =>
            other is not null && Equals(this.foq, other.foq) && Equals(this.fos, other.fos) && Equals(this.fot, other.fot)
            && Equals(this.fou, other.fou) && this.fov == other.fov;

        public override bool Equals(object obj) => this.Equals(obj as TriggerMetrics);

        public override int GetHashCode() => HashCode.Combine(this.foq, this.fos, this.fot, this.fou, this.fov);
    }
}
