/*
 * Builds a plain-text diagnostics report in a fixed order. It starts with application, version and
 * metadata lines and the install directory, followed by culture, OS, CLR and framework versions,
 * memory and screen size. Licensing descriptions and signature come next, then a summary of debug
 * log files. Blank lines separate the groups. The log summary is the only section that catches
 * exceptions, so a failure in any other helper propagates out of BuildDiagnosticsReport.
 */
using System;
using System.IO;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Licensing;

internal static class DiagnosticsReport
{
    public static string BuildDiagnosticsReport()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine(GetApplicationAndRuntimeInfoLines());
        sb.AppendLine(GetInstallationAndEnvironmentLines());
        sb.AppendLine(DiagnosticsHelper.GetCulture());
        sb.AppendLine(DiagnosticsHelper.GetOperatingSystem());
        sb.AppendLine(DiagnosticsHelper.GetClrVersion());
        sb.AppendLine(DiagnosticsHelper.GetLatestNetFrameworkVersion());
        sb.AppendLine(DiagnosticsHelper.GetPhysicalMemory());
        // Uses the virtual screen size, which spans all monitors.
        sb.AppendLine($"{ResourceStrings.ResolveString(548475606)}{SystemParameters.VirtualScreenWidth}{ResourceStrings.ResolveString(548475644)}{SystemParameters.VirtualScreenHeight}");
        sb.AppendLine();
        sb.AppendLine(GetLicenseConfigurationDescriptionLines());
        sb.AppendLine(GetLicenseDescriptionLines());
        sb.AppendLine(LicenseManager.GetSignature());
        sb.AppendLine();
        // Append rather than AppendLine, because the summary already ends with a line break.
        sb.Append(GetLogFileContentSummaryLines());
        return sb.ToString();
    }

    private static string GetApplicationAndRuntimeInfoLines()
    {
        // Null metadata is replaced by resource fallback text.
        string inst = WindowHelper.GetPrimaryMetadata() ?? ResourceStrings.ResolveString(548475634);
        string ad = WindowHelper.GetSecondaryMetadata() ?? ResourceStrings.ResolveString(548475623);
        return string.Concat(
            AppUtil.GetApplicationProductName(null),
            ResourceStrings.ResolveString(548475539),
            AppUtil.GetApplicationVersionString(null),
            ResourceStrings.ResolveString(548627627),
            inst,
            ResourceStrings.ResolveString(548475522),
            ad,
            ResourceStrings.ResolveString(548475576));
    }

    private static string GetInstallationAndEnvironmentLines()
    {
        return ResourceStrings.ResolveString(548475567) + AppDomain.CurrentDomain.BaseDirectory;
    }

    private static string GetLicenseConfigurationDescriptionLines()
    {
        return LicenseManager.GetLicenseConfigurationDescriptionForLogs();
    }

    private static string GetLicenseDescriptionLines()
    {
        return LicenseManager.LicenseInfo.GetDescriptionForLogs();
    }

    private static string GetLogFileContentSummaryLines()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(ResourceStrings.ResolveString(548475475));
        sb.AppendLine();
        try
        {
            string path = Global.DebugLogPath;
            string pattern = ResourceStrings.ResolveString(548475495);
            string[] files = Directory.GetFiles(path, pattern);
            int includedCount = 0;
            foreach (string file in files)
            {
                // FileShare.ReadWrite allows opening logs that another writer still holds open.
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.IndexOf(ResourceStrings.ResolveString(548475419), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            sb.AppendLine(file);
                            includedCount++;
                            // Stops at the first matching line, so each file is listed and counted
                            // at most once and the rest of it is not read.
                            break;
                        }
                    }
                }
            }
            // For example, with 5 matching files of which 2 contain the search text, this line
            // reads 5 and 2, joined by resource text.
            sb.AppendLine($"{files.Length}{ResourceStrings.ResolveString(548475403)}{includedCount}{ResourceStrings.ResolveString(548475444)}");
        }
        catch (Exception ex)
        {
            // An exception from the directory scan or any file ends the loop. File names already
            // appended remain, the count line is skipped and the error message is appended.
            sb.AppendLine(string.Concat(ResourceStrings.ResolveString(548475347), ex.Message));
        }
        return sb.ToString();
    }
}
