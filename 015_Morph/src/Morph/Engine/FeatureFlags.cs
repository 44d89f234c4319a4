using System;

namespace Morph.Engine
{
    /// <summary>
    /// Exposes feature flags from engine to the caller.
    /// These flags might be mutated by end user using special settings patches.
    /// </summary>
    [Serializable]
    public class FeatureFlags
    {
        /// <summary>
        /// Use the old F# csv parser shipped in FsLib which contains a bug that adds Tab to the escapable characters list and Comma to non-escapable.
        /// This might be used for backwards compatibility until system stabiilty can be proven on a larger scale.
        /// </summary>
        public static bool UseLegacyCsvParser { get; set; }
    }
}
