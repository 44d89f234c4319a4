using System;
using System.IO;
using MorphCmd.Common.RunOptions;
using Newtonsoft.Json.Linq;

namespace MorphCmd.Common.Configuration;

/// <summary>
/// The settings of morph-cmd, built in layers: the configuration file first, then what the
/// command line gives over it. Unset values stay null.
/// </summary>
/// <remarks>
/// The file is a JSON object, for example
/// <code>{ "LicenseKeyFilePath": "/path/to/license.key", "LogFolder": "/var/log/morph" }</code>
/// Names are matched without regard to case; other names are kept in UnknownSettings for the
/// validator.
/// </remarks>
public sealed class ProgramConfiguration
{
    public const string LicenseKeyFilePathName = nameof(LicenseKeyFilePath);
    public const string LogFolderName = nameof(LogFolder);

    /// <summary>
    /// The licence key file; without one the run has no licence.
    /// </summary>
    public string LicenseKeyFilePath { get; set; }

    /// <summary>
    /// Folder of the project logs; when null the log goes beside the project file.
    /// </summary>
    public string LogFolder { get; set; }

    /// <summary>
    /// Setting names of the configuration file that morph-cmd does not know.
    /// </summary>
    public System.Collections.Generic.List<string> UnknownSettings { get; } = new();

    public ProgramConfiguration AddFromFileIfExists(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return this;
        }

        var text = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(text))
        {
            return this;
        }

        JObject settings;
        try
        {
            settings = JObject.Parse(text);
        }
        catch (Newtonsoft.Json.JsonReaderException e)
        {
            throw new InvalidDataException($"Configuration file {path} is not a JSON object: {e.Message}", e);
        }

        var folder = Path.GetDirectoryName(Path.GetFullPath(path));
        foreach (var property in settings.Properties())
        {
            // An empty value counts as not set; a relative path is taken from the file's folder.
            var value = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
            value = string.IsNullOrWhiteSpace(value) ? null : Path.GetFullPath(value, folder);
            if (string.Equals(property.Name, LicenseKeyFilePathName, StringComparison.OrdinalIgnoreCase))
            {
                LicenseKeyFilePath = value;
            }
            else if (string.Equals(property.Name, LogFolderName, StringComparison.OrdinalIgnoreCase))
            {
                LogFolder = value;
            }
            else
            {
                UnknownSettings.Add(property.Name);
            }
        }

        return this;
    }

    /// <summary>
    /// Values given on the command line take precedence over those of the file.
    /// </summary>
    public ProgramConfiguration AddFromCommandLine(CommonRunOptions options)
    {
        if (options == null)
        {
            return this;
        }
        if (!string.IsNullOrEmpty(options.LicenseKeyFilePath))
        {
            LicenseKeyFilePath = Path.GetFullPath(options.LicenseKeyFilePath);
        }
        if (!string.IsNullOrEmpty(options.LogFolder))
        {
            LogFolder = Path.GetFullPath(options.LogFolder);
        }
        return this;
    }
}
