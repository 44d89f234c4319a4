/*
 * Checks that the process temp directory allows creating, writing and deleting a file, and builds
 * a user-facing startup error when it does not. ProbeWritableTempPath writes a uniquely named file
 * and deletes it again. Any exception along the way turns into a NotWritable result that carries
 * the checked path, a message naming the current account, and the exception.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace Morph.Agent.Services;

/// <summary>
/// Probes Worker process temporary directory streaming availability.
/// </summary>
internal sealed class WorkerTempPathProbeService : IWorkerTempPathProbeService
{
    /// <summary>
    /// Probes if process temporary directory is writable.
    /// </summary>
    public WorkerTempPathProbeResult ProbeWritableTempPath()
    {
        // Both paths start empty so the catch block can tell how far the probe got; if GetTempPath
        // fails, the path is reported as "<unresolved>".
        string tempPath = string.Empty;
        string probeFilePath = string.Empty;
        try
        {
            tempPath = Path.GetTempPath();
            // A fresh GUID in the file name keeps concurrent workers from colliding on the same
            // probe file.
            probeFilePath = Path.Combine(tempPath, $"tordanix-worker-temp-check-{Guid.NewGuid():N}.tmp");

            string payload = Guid.NewGuid().ToString("N");
            // Writing and then deleting checks the create, write and delete access that the
            // failure message asks for.
            File.WriteAllText(probeFilePath, payload);
            File.Delete(probeFilePath);

            return WorkerTempPathProbeResult.Writable(tempPath);
        }
        catch (Exception ex)
        {
            try
            {
                // File.Exists returns false for an empty path, so a failure before probeFilePath
                // was set skips the delete.
                if (File.Exists(probeFilePath))
                    File.Delete(probeFilePath);
            }
            catch
            {
                // Ignore cleanup failures for already failed probe.
            }

            string accountName = ResolveCurrentAccountName();
            string reportedPath = string.IsNullOrWhiteSpace(tempPath) ? "<unresolved>" : tempPath;
            string message =
                $"Worker startup failed: temporary directory is not writable. \r\n" +
                $"Checked path: '{reportedPath}'. \r\n" +
                $"Account '{accountName}' must have create/write/delete access to this folder, " +
                $"or TEMP/TMP env variable of that user must point to a writable folder.";

            return WorkerTempPathProbeResult.NotWritable(reportedPath, message, ex);
        }
    }

    private static string ResolveCurrentAccountName()
    {
        try
        {
            // WindowsIdentity is used only on Windows; elsewhere, or if it throws, the name comes
            // from Environment.UserName.
            if (OperatingSystem.IsWindows())
                return WindowsIdentity.GetCurrent().Name;
        }
        catch
        {
            // Fall through to env username.
        }

        return Environment.UserName;
    }
}
