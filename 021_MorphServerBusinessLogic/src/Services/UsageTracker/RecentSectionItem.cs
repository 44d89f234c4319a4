/*
 * Immutable value recording a tracked feature visited in a named space with first and last visit
 * times; WithLastVisit copies it with a new last time.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.UsageTracker;

public readonly struct RecentSectionItem
{
    public RecentSectionItem(string spaceName,TrackedFeature feature, DateTime first, DateTime last)
    {
        // Null names throw here, though default(RecentSectionItem) skips the constructor.
        this.SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
        this.TrackedFeature = feature;
        this.FirstVisitAt = first;
        this.LastVisitAt = last;
    }

    public string SpaceName { get; }
    public TrackedFeature TrackedFeature { get; }
    public DateTime FirstVisitAt { get; }
    public DateTime LastVisitAt { get; }

    public RecentSectionItem WithLastVisit(DateTime ts)
    {
        return new RecentSectionItem(this.SpaceName,TrackedFeature,this.FirstVisitAt, ts);
    }
}
