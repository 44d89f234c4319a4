/// <summary>
/// The version of the job files the launcher writes (the version attribute of a job's root, ScheduledJob.ToXml).
/// </summary>
internal static class LauncherJobVersion
{
    public const int Job = 1;
}
