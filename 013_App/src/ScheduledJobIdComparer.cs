/*
 * Treats two scheduled jobs as equal when their IdAsString texts match, and hashes by that text. A
 * null job never equals anything and hashes to 0.
 */
using System.Collections;
using System.Collections.Generic;

internal sealed partial class ScheduledJobIdComparer : IEqualityComparer<ScheduledJob>, IEqualityComparer
{
    public bool Equals(ScheduledJob x, ScheduledJob y)
    {
        return x != null && y != null && x.IdAsString == y.IdAsString;
    }

    public int GetHashCode(ScheduledJob obj)
    {
        return obj?.IdAsString?.GetHashCode() ?? 0;
    }
}
