/*
 * Builds short labelled strings that describe the running environment: culture, operating system,
 * physical memory, runtime and globalization library, and the .NET Framework release recorded in
 * the registry. On Windows, the OS and memory details come from WMI queries through one shared
 * helper, and the framework release comes from the registry; other hosts get a plain fallback
 * first. Each public method catches its own exceptions and returns text instead, so a caller can
 * join the results without guarding any of them.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Morph.FSContracts;

namespace Morph.CSContracts.Util;

public class DiagnosticsHelper {
    public static string GetCulture() {
        try {
            var Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            return $"Culture: {Culture.DisplayName} ({Culture.Name})";
        } catch (Exception ex) {
            return "Failed to get data: " + ex.Message;
        }
    }

    /// <summary>
    /// Runs the WQL query and returns the first row; First throws when the query yields nothing,
    /// and every caller absorbs that in its catch. The caller owns the returned object and disposes
    /// it.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static ManagementObject GetMgmtObject(string aQuery) {
        using var Searcher = new ManagementObjectSearcher(aQuery);
        using var Results = Searcher.Get();
        return Results.Cast<ManagementObject>().First();
    }

    public static string GetOperatingSystem() {
        if (!OperatingSystem.IsWindows())
            return $"OS: {Environment.OSVersion}";;

        string WindowsInfo;

        try {
            using var Handle = GetMgmtObject("SELECT Caption, Version FROM Win32_OperatingSystem");
            var Name = ((string)Handle["Caption"]).Trim();
            var Version = (string)Handle["Version"];
            WindowsInfo = $"OS: {Name} {Version}";
        } catch (Exception) {
            // Any WMI failure, including an empty result or a missing property, still yields a
            // usable label, just without version detail.
            WindowsInfo = "OS: Windows";
        }

        return WindowsInfo;
    }

    public static string GetPhysicalMemory() {
        if (!OperatingSystem.IsWindows())
            return "Mem: n/a";;

        try {
            using var Handle = GetMgmtObject("SELECT TotalVisibleMemorySize FROM Win32_OperatingSystem");
            // TotalVisibleMemorySize is reported in kilobytes, hence the multiply: 16777216
            // becomes 17179869184 bytes before formatting.
            return "Mem: " + ContractsUtil.FormatSizeInBytes(Convert.ToInt64(Handle["TotalVisibleMemorySize"]) * 1024);
        } catch (Exception) {
            return "Mem: unknown";
        }
    }

    public static string GetClrVersion() {
        try {
            return "CLR: " + RuntimeInformation.FrameworkDescription + ", " + GetGlobalizationMode();
        } catch (Exception) {
            return "CLR: Just Now";
        }
    }

    public static GlobalizationLibrary DetectGlobalizationLibrary() {
        try {
            var ICUData = System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Version;
            byte[] SortIDBytes = ICUData.SortId.ToByteArray();
            // Rebuilds an int from the first four bytes of the sort GUID in little-endian order;
            // ICU is reported only when that value is nonzero and equals the full sort version,
            // otherwise NLS.
            var CompareInfoSortVersion = (SortIDBytes[3] << 24) | (SortIDBytes[2] << 16) | (SortIDBytes[1] << 8) | SortIDBytes[0];
            return CompareInfoSortVersion != 0 && CompareInfoSortVersion == ICUData.FullVersion ? GlobalizationLibrary.ICU : GlobalizationLibrary.NLS;
        } catch (Exception) {
            return GlobalizationLibrary.Unknown;
        }
    }

    public static string GetGlobalizationMode() {
        return $"GL: {DetectGlobalizationLibrary()}";
    }

    public static string GetLatestNetFrameworkVersion() {
        string VersionString = "Unknown";
        int Version = 0;

        if (!OperatingSystem.IsWindows())
            return "n/a (not Windows-based)";;

        const string RegistrySubKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        const string RegistryValueName = "Release";

        try {
            using RegistryKey Entry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegistrySubKey);
            // A missing key or value leaves the label as Unknown and the number as 0.
            if (Entry is not null && Entry.GetValue(RegistryValueName) is not null) {
                Version = (int)Entry.GetValue(RegistryValueName);
                // Thresholds are tested from highest to lowest, so the first one met wins; for
                // example 461808 fails the first test and yields Win.10.1+, while a value below
                // 378389 stays Unknown.
                if (Version >= 528040)
                    VersionString = "Win.11+";
                else if (Version >= 461808)
                    VersionString = "Win.10.1+";
                else if (Version >= 461308)
                    VersionString = "Win.10";
                else if (Version >= 460798)
                    VersionString = "Win.7.1+";
                else if (Version >= 394802)
                    VersionString = "Win.8.1+";
                else if (Version >= 394254)
                    VersionString = "Win.8.1";
                else if (Version >= 393295)
                    VersionString = "Win.8+";
                else if (Version >= 379893)
                    VersionString = "Win.Vista SP2+";
                else if (Version >= 378675)
                    VersionString = "XP SP3+";
                else if (Version >= 378389)
                    VersionString = "XP SP3";
            }
        } catch (Exception Ex) {
            // The exception text replaces the label, while Version keeps whatever was read before
            // the failure.
            VersionString = Ex.Message;
        }

        return $"VC: {VersionString} ({Version})";
    }
}
