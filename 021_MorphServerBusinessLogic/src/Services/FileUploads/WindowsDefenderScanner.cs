/*
 * Scans files with Windows Defender's command-line tool and reports whether Defender can be used
 * at all. GetStatusAsync locates MpCmdRun.exe in the newest Defender platform directory and
 * checks, through PowerShell's Get-MpComputerStatus, that antivirus protection is enabled. It
 * keeps the first result for the life of the instance. ScanFileAsync locates the executable again
 * on every call, scans one file with remediation disabled, and reads the output for a threat line;
 * it does not consult the cached status. Both child processes are awaited by racing their Exited
 * event against a timeout, while standard output and error are read concurrently.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class WindowsDefenderScanner : IQuarantineFileScanner
{
    /// <summary>
    /// Set on the first successful or unsuccessful check and never cleared, so later changes to
    /// Defender's state are not seen by this instance.
    /// </summary>
    private ScannerStatus? _cachedScannerStatus;
    public string Id { get; set; } = "WindowsDefender";
    public string DisplayName { get; set; } = "Windows Defender";
    /// <summary>
    /// Milliseconds, used as the Task.Delay limit for a single file scan.
    /// </summary>
    public const int DefenderScanTimeout = 60000; // 60 seconds

    public async Task<ScannerStatus> GetStatusAsync(CancellationToken token)
    {
        if (_cachedScannerStatus != null)
        {
            return _cachedScannerStatus;
        }
        
        try
        {
            // Throws when the platform directory or executable is missing; the catch below turns
            // that into a cached Unavailable status carrying the exception message.
            var defenderPath = await FindDefenderExecutableAsync(token);
            var (isEnabled, reason) = await EnsureDefenderActive(token);

            if (!isEnabled)
            {
                Loggers.WebConsole.Warning(
                    "Windows Defender is not available: " + reason);
                _cachedScannerStatus = new ScannerStatus.Unavailable(reason);
                return _cachedScannerStatus;
            }
            
            _cachedScannerStatus = new ScannerStatus.Available(defenderPath);
            return _cachedScannerStatus;
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            _cachedScannerStatus = new ScannerStatus.Unavailable(ex.Message);
            return _cachedScannerStatus;
        }
    }

    /// <summary>
    /// Returns (true, "") only when the command exits with code 0 within 5 seconds, its output
    /// contains AMProductVersion, and AntivirusEnabled reads True in any letter case; every other
    /// outcome returns false with a reason.
    /// </summary>
    private async Task<(bool isEnabled, string reason)> EnsureDefenderActive(CancellationToken token)
    {
        var discoveryStartInfo = new ProcessStartInfo
        {
            FileName = "powershell",
            Arguments = "Get-MpComputerStatus",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
            
        using var process = new Process();
            
        var tcs = new TaskCompletionSource<bool>();
            
        process.StartInfo = discoveryStartInfo;
        process.EnableRaisingEvents = true;
        // EnableRaisingEvents and this handler are set before Start so the Exited event, and with
        // it tcs, is not missed.
        process.Exited += (_, _) =>
        {
            tcs.TrySetResult(true);
        };
        process.Start();

        // Both streams are read concurrently while the timeout runs, so the 5-second limit covers
        // the whole command.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorOutputTask = process.StandardError.ReadToEndAsync();

        // Cancelling the token ends the delay early, so this branch also runs on cancellation: the
        // process is killed, then the cancellation is rethrown instead of reporting a timeout.
        if (await Task.WhenAny(tcs.Task, Task.Delay(5000, token)) != tcs.Task)
        {
            try
            {
                process.Kill();
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Warning(ex, "Failed to kill Windows Defender discovery process");
            }
            
            token.ThrowIfCancellationRequested();
            return (false, "Defender Discovery command timed out");
        }

        var output = await outputTask;
        var errorOutput = await errorOutputTask;

        if (process.ExitCode != 0)
        {
            return (false, $"Defender Discovery command failed with exit code {process.ExitCode}: {errorOutput}");
        }

        if (!output.Contains("AMProductVersion"))
        {
            return (false, "Windows Defender is not active");
        }
        
        // Captures the rest of the matching line, for example "True" from "AntivirusEnabled :
        // True"; Trim removes trailing whitespace such as a carriage return.
        var match = Regex.Match(output, @"AntivirusEnabled\s*:\s*(.+)");

        if (!match.Success)
        {
            return (false, "AntivirusEnabled property not found in output");
        }
        
        if (!string.Equals(match.Groups[1].Value.Trim(), "True", StringComparison.OrdinalIgnoreCase))
        {
            return (false, "Windows Defender is disabled in operating system settings");
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// Throws when the file is missing or Defender's executable cannot be found; a timeout or
    /// cancellation is reported as a threat rather than thrown.
    /// </summary>
    public async Task<QuarantineScanResult> ScanFileAsync(string filePath, string originalFileName, CancellationToken token)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Can't scan file for threats - file not found", filePath);
        }

        var defenderPath = await FindDefenderExecutableAsync(token);
        
        // ArgumentList passes each argument separately, so a file path containing spaces stays one
        // argument.
        var startInfo = new ProcessStartInfo
        {
            FileName = defenderPath,
            ArgumentList = { "-Scan", "-ScanType", "3", "-File", filePath, "-DisableRemediation" },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process();
        var tcs = new TaskCompletionSource<bool>();
        process.StartInfo = startInfo;
        process.EnableRaisingEvents = true;
        process.Exited += (_, _) =>
        {
            tcs.TrySetResult(true);
        };
        process.Start();
        
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        
        // Cancellation ends the delay here too, but unlike the discovery check it is not rethrown:
        // a cancelled or timed-out scan kills the process and is reported as a threat named
        // "Timeout".
        if (await Task.WhenAny(tcs.Task, Task.Delay(DefenderScanTimeout, token)) != tcs.Task)
        {
            try
            {
                process.Kill();
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Warning(ex, "Failed to kill Windows Defender scan process");
            }
            
            return new QuarantineScanResult
            {
                ThreatsFound = true,
                ThreatName = "Timeout",
                FilePath = filePath,
                FullOutput = "Windows Defender scan timed out"
            };
        }
        
        var output = await outputTask;
        // Standard error is awaited only so that the read completes; its text is discarded.
        await errorTask;
        
        // Parse the output to determine if threats were found
        var threatName = string.Empty;
        var threat = false;
        // The first "Threat" line found in the output supplies the name, taken from the rest of
        // that line.
        var threatMatch = Regex.Match(output, @"Threat\s*:\s*(.+)");
        
        if (threatMatch.Success)
        {
            threatName = threatMatch.Groups[1].Value.Trim();
            threat = true;
        }
        
        // A nonzero exit code with no named threat is still treated as a threat, whose name becomes
        // "Unknown".
        if (process.ExitCode != 0 && !threat)
        {
            Loggers.WebConsole.Warning(
                "Windows Defender scan failed for file " + originalFileName + " with exit code " + process.ExitCode + ", this may indicate a threat");

            threat = true;
        }
        
        // ThreatName falls back to "Unknown" whenever no name was parsed, including clean results.
        // For example, exit code 0 with no Threat line gives ThreatsFound false and ThreatName
        // "Unknown".
        return new QuarantineScanResult
        {
            ThreatsFound = threat,
            ThreatName = string.IsNullOrEmpty(threatName) ? "Unknown" : threatName,
            FilePath = filePath,
            FullOutput = output
        };
    }
    
    /// <summary>
    /// Runs synchronously despite returning a Task. It throws DirectoryNotFoundException or
    /// FileNotFoundException when nothing usable exists, and checks cancellation before probing
    /// each directory.
    /// </summary>
    private Task<string> FindDefenderExecutableAsync(CancellationToken token)
    {
        var defenderBaseDirectory = @"C:\ProgramData\Microsoft\Windows Defender\Platform\";
        
        if (!Directory.Exists(defenderBaseDirectory))
        {
            throw new DirectoryNotFoundException("Windows Defender base directory not found");
        }
        
        var versionDirectories = Directory.GetDirectories(defenderBaseDirectory);
            
        if (versionDirectories.Length == 0)
        {
            throw new FileNotFoundException("No Windows Defender version directories found");
        }
        
        // Descending sort by the version in the directory name, so the most recent version directory
        // that holds MpCmdRun.exe wins.
        Array.Sort(versionDirectories, CompareVersionDirectories);
        Array.Reverse(versionDirectories);  // Sort to get the most recent version
            
        foreach (var versionDir in versionDirectories)
        {
            token.ThrowIfCancellationRequested();
                
            var defenderExePath = Path.Combine(versionDir, "MpCmdRun.exe");
            if (File.Exists(defenderExePath))
            {
                return Task.FromResult(defenderExePath);
            }
        }
        
        throw new FileNotFoundException("Windows Defender executable not found");
    }

    /// <summary>
    /// Orders directories by the part of the folder name before the first '-', parsed as a Version.
    /// For example, "4.18.2-0" is less than "4.18.10-0", although an ordinal string comparison
    /// would put it after. Equal versions, and pairs where neither name parses, fall back to an
    /// ordinal comparison of the full paths.
    /// </summary>
    private static int CompareVersionDirectories(string left, string right)
    {
        var leftParsed = Version.TryParse(Path.GetFileName(left).Split('-')[0], out var leftVersion);
        var rightParsed = Version.TryParse(Path.GetFileName(right).Split('-')[0], out var rightVersion);

        if (leftParsed && rightParsed)
        {
            var result = leftVersion!.CompareTo(rightVersion);
            if (result != 0)
            {
                return result;
            }
        }
        else if (leftParsed != rightParsed)
        {
            // A parseable name ranks above an unparseable one, so after the reverse, parseable
            // version directories are probed first.
            return leftParsed ? 1 : -1;
        }

        return string.CompareOrdinal(left, right);
    }
}
