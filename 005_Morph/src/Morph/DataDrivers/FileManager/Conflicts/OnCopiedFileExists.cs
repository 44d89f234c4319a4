using System.ComponentModel;

namespace Morph.DataDrivers.FileManager.Conflicts;

/// <summary>
/// Overwrite is pinned to 0, so default(OnCopiedFileExists) means overwrite.
/// </summary>
public enum OnCopiedFileExists
{
    /// <summary>
    /// Overwrite. This is the default behavior.
    /// </summary>
    [Description("Always overwrite")] Overwrite = 0,

    /// <summary>
    /// skip
    /// </summary>
    [Description("Always skip")] Skip,

    /// <summary>
    /// ask
    /// </summary>
    [Description("Ask me what to do")] Ask
}
