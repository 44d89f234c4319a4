using System;
using System.Diagnostics;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Runs a system tool (netsh, sc.exe, setspn.exe) without a window and captures what it prints.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Starts the process hidden in the given working directory (the current one when null) and waits for it
        /// to end; with a timeout, a process still running then is killed and counts as failed. A process that
        /// cannot be started throws.
        /// </summary>
        public static ProcessResult ExcecuteProcessHidden(string fileName, string arguments, string workingDirectory = null, TimeSpan? timeout = null)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            using var process = Process.Start(startInfo);
            // Both streams are read at once, so a tool that fills one of them does not block.
            var output = process.StandardOutput.ReadToEndAsync();
            _ = process.StandardError.ReadToEndAsync();
            if (timeout.HasValue && !process.WaitForExit(timeout.Value))
            {
                process.Kill(true);
                process.WaitForExit();
                return new ProcessResult(false, output.Result);
            }

            process.WaitForExit();
            return new ProcessResult(process.ExitCode == 0, output.Result);
        }
    }

    /// <summary>
    /// The end of a process run: it succeeded when it exited with code 0 in time.
    /// </summary>
    public sealed class ProcessResult
    {
        public ProcessResult(bool succeed, string standartOutput)
        {
            Succeed = succeed;
            StandartOutput = standartOutput;
        }

        public bool Succeed { get; }
        public string StandartOutput { get; }
    }
}
