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
        internal TriggerMetrics metrics;

        internal TriggerSourceConfiguration configuration;

        internal TriggerOperationalState operationalState;

        public TriggerDataModel(TriggerMetrics metrics, TriggerSourceConfiguration configuration, TriggerOperationalState operationalState)
        {
            this.metrics = metrics;
            this.configuration = configuration;
            this.operationalState = operationalState;
        }

        public TriggerMetrics Metrics => this.metrics;

        public TriggerSourceConfiguration Configuration => this.configuration;

        public TriggerOperationalState OperationalState => this.operationalState;

        public bool Equals(TriggerDataModel other) =>
            other is not null && Equals(this.metrics, other.metrics) && Equals(this.configuration, other.configuration) && Equals(this.operationalState, other.operationalState);

        public override bool Equals(object obj) => this.Equals(obj as TriggerDataModel);

        public bool Equals(object other, IEqualityComparer comparer) =>
            other is TriggerDataModel o && comparer.Equals(this.metrics, o.metrics) && comparer.Equals(this.configuration, o.configuration) && comparer.Equals(this.operationalState, o.operationalState);

        public override int GetHashCode() => HashCode.Combine(this.metrics, this.configuration, this.operationalState);

        public int GetHashCode(IEqualityComparer comparer) =>
            HashCode.Combine(this.metrics == null ? 0 : comparer.GetHashCode(this.metrics), this.configuration == null ? 0 : comparer.GetHashCode(this.configuration), this.operationalState == null ? 0 : comparer.GetHashCode(this.operationalState));
    }
}
