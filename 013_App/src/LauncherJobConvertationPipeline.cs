using System;
using System.Xml.Linq;
using Morph.Scheduler.Converter;

/// <summary>
/// Checks the launcher's job files: a file of another version than <see cref="LauncherJobVersion.Job"/> is not read.
/// </summary>
internal sealed class LauncherJobConvertationPipeline : JobBaseConvertationPipeline
{
    public override int ActiveVersion => LauncherJobVersion.Job;

    public override void HandleError(XElement rootXml, Exception ex, int ver, int activeVersion)
    {
        string jobId = rootXml.Element("ID")?.Value ?? string.Empty;
        throw new Exception(string.Format("Unable to convert launcher job '{0}' version {1} into {2}: {3}", jobId, ver, activeVersion, ex.Message));
    }
}
