using System.Collections;

internal sealed partial class ScheduledJobIdComparer
{
    bool IEqualityComparer.Equals(object x, object y) => Equals(x as ScheduledJob, y as ScheduledJob);

    int IEqualityComparer.GetHashCode(object obj) => GetHashCode(obj as ScheduledJob);
}
