using System;
using System.IO;

namespace MorphCmd.Common.Services;

/// <summary>
/// Where morph-cmd keeps its own files: the configuration file and its application log, in the
/// user's local application data folder.
/// </summary>
public static class PathService
{
    public const string ConfigFileName = "morph-cmd.config.json";

    public static string ApplicationFolder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "TordaNix",
        "morph-cmd");

    public static string ApplicationLogFolder { get; } = Path.Combine(ApplicationFolder, "Logs");

    public static string ConfigPath { get; } = Path.Combine(ApplicationFolder, ConfigFileName);

    public static void EnsureFoldersCreated()
    {
        Directory.CreateDirectory(ApplicationFolder);
        Directory.CreateDirectory(ApplicationLogFolder);
    }
}
