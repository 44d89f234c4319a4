using System.Collections.Generic;
using System.IO;
using MorphCmd.Common.Configuration;

namespace MorphCmd.Common.Services;

/// <summary>
/// Checks that the files and folders the configuration names are there, and that the
/// configuration file holds no unknown settings.
/// </summary>
public sealed class ConfigurationValidator : IConfigurationValidator
{
    public IEnumerable<string> CollectValidationErrors(ProgramConfiguration configuration)
    {
        foreach (var name in configuration.UnknownSettings)
        {
            yield return $"Unknown setting '{name}' in {PathService.ConfigPath}.";
        }

        if (configuration.LicenseKeyFilePath != null && !File.Exists(configuration.LicenseKeyFilePath))
        {
            yield return $"{ProgramConfiguration.LicenseKeyFilePathName}: licence key file not found: {configuration.LicenseKeyFilePath}";
        }

        if (configuration.LogFolder != null && !Directory.Exists(configuration.LogFolder))
        {
            yield return $"{ProgramConfiguration.LogFolderName}: folder not found: {configuration.LogFolder}";
        }
    }
}
