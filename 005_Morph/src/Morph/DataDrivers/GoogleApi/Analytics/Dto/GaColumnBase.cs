/*
 * Abstract shape of a report column: a settable id, metric and dimension flags, and a display
 * label.
 */
namespace Morph.DataDrivers.GoogleApi.Analytics.Dto
{
    public abstract class GaColumnBase
    {
        public abstract string Id { get; set; }

        public abstract bool IsMetric { get; }

        public abstract bool IsDimension { get; }

        public abstract string DisplayName { get; }
    }
}
