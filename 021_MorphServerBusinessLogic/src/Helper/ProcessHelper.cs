using System;
using System.Diagnostics;
using System.IO;
using Morph.Server.BusinessLogic.Services;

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

        /// <summary>
        /// Runs a script the administrator put in the system scripts folder (the server's on-start or on-stop
        /// script) through the command interpreter, hidden. A missing script is no error: nothing runs. What the
        /// script prints goes to the server log; a script that fails, or cannot be started, is reported to the
        /// server log and to the Windows event log.
        /// </summary>
        public static void ExecuteStartupCmdFile(IWindowsEventLogger windowsEventLogger, Morph.Scheduler.ILogger logger, string cmdFilePath)
        {
            if (!File.Exists(cmdFilePath))
            {
                return;
            }

            var fullPath = Path.GetFullPath(cmdFilePath);
            logger.LogInfo($"Executing '{fullPath}'...");
            try
            {
                var result = ExcecuteProcessHidden("cmd.exe", $"/c \"{fullPath}\"");
                if (!string.IsNullOrWhiteSpace(result.StandartOutput))
                {
                    logger.LogInfo(result.StandartOutput.TrimEnd());
                }

                if (result.Succeed)
                {
                    logger.LogInfo($"'{fullPath}' completed.");
                }
                else
                {
                    var message = $"'{fullPath}' failed.";
                    logger.LogError(message);
                    windowsEventLogger.Write(Morph.Scheduler.LogLevel.Error, message);
                }
            }
            catch (Exception ex)
            {
                logger.LogException(ex, $"Unable to execute '{fullPath}'.");
                windowsEventLogger.WriteException(ex, new[] { fullPath });
            }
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
