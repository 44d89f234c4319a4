namespace MorphCmd.Common.RunOptions;

/// <summary>
/// What the command line asked for. The options shared by every command are kept here; the
/// configuration reads them over the values of the configuration file.
/// </summary>
public abstract class CommonRunOptions
{
    /// <summary>
    /// A licence key file given on the command line; null when not given.
    /// </summary>
    public string LicenseKeyFilePath { get; init; }

    /// <summary>
    /// The folder for the project log given on the command line; null when not given.
    /// </summary>
    public string LogFolder { get; init; }
}
