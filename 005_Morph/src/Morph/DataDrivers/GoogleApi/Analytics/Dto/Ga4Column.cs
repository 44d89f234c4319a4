/*
 * Describes one report column as either a metric or a dimension. Columns are built through the two
 * factory methods, because the constructor is private.
 */
namespace Morph.DataDrivers.GoogleApi.Analytics.Dto
{
    public sealed class Ga4Column : GaColumnBase
    {
        private readonly string altDisplayName;
        /// <summary>
        /// Not readonly, because the Id setter can replace it after construction.
        /// </summary>
        private string id;
        private readonly bool isMetric;
        private readonly bool isDimension;

        private Ga4Column(string id, string altDisplayName, bool isMetric)
        {
            this.altDisplayName = altDisplayName;
            this.id = id;
            this.isMetric = isMetric;
            // The two flags are always opposite, so each column is exactly one kind.
            this.isDimension = !isMetric;
        }

        public static Ga4Column MetricColumn(string id, string uiName)
        {
            return new Ga4Column(id, uiName, isMetric: true);
        }

        public static Ga4Column DimensionColumn(string id, string uiName)
        {
            return new Ga4Column(id, uiName, isMetric: false);
        }

        public override string Id
        {
            get => this.id;
            set => this.id = value;
        }

        public override bool IsMetric
        {
            get => this.isMetric;
        }

        public override bool IsDimension
        {
            get => this.isDimension;
        }

        public override string DisplayName
        {
            // For example, altDisplayName "Sessions" with Id "sessions" gives "Sessions
            // (sessions)"; a later change to Id shows up here.
            get => $"{this.altDisplayName} ({this.Id})";
        }
    }
}
