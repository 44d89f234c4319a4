using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// A trigger as the server shows it (an F# record): its metrics, its configuration and its running state.
    /// </summary>
    [Serializable]
    public sealed class TriggerDataModel : IEquatable<TriggerDataModel>, IStructuralEquatable
    {
        internal TriggerMetrics fph;

        internal TriggerSourceConfiguration fpi;

        internal TriggerOperationalState fpj;

        public TriggerDataModel(TriggerMetrics metrics, TriggerSourceConfiguration configuration, TriggerOperationalState operationalState)
        {
            this.fph = metrics;
            this.fpi = configuration;
            this.fpj = operationalState;
        }

        public TriggerMetrics Metrics => this.fph;

        public TriggerSourceConfiguration Configuration => this.fpi;

        public TriggerOperationalState OperationalState => this.fpj;

        public bool Equals(TriggerDataModel other) =>
            other is not null && Equals(this.fph, other.fph) && Equals(this.fpi, other.fpi) && Equals(this.fpj, other.fpj);

        public override bool Equals(object obj) => this.Equals(obj as TriggerDataModel);

        public bool Equals(object other, IEqualityComparer comparer) =>
            other is TriggerDataModel o && comparer.Equals(this.fph, o.fph) && comparer.Equals(this.fpi, o.fpi) && comparer.Equals(this.fpj, o.fpj);

        public override int GetHashCode() => HashCode.Combine(this.fph, this.fpi, this.fpj);

        public int GetHashCode(IEqualityComparer comparer) =>
            HashCode.Combine(this.fph == null ? 0 : comparer.GetHashCode(this.fph), this.fpi == null ? 0 : comparer.GetHashCode(this.fpi), this.fpj == null ? 0 : comparer.GetHashCode(this.fpj));
    }
}
