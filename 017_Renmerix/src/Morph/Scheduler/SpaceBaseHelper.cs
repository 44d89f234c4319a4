using System;

namespace Morph.Scheduler
{
    /// <summary>
    /// Space names: a space is found by its name ignoring case and surrounding whitespace.
    /// </summary>
    public static class SpaceBaseHelper
    {
        /// <summary>
        /// The key a space name is kept and looked up under: trimmed and lower case. Null stays null.
        /// </summary>
        public static string NormalizeName(string spaceName) => spaceName?.Trim().ToLowerInvariant();

        /// <summary>
        /// Whether two space names name the same space.
        /// </summary>
        public static bool NormalizedNameEquals(string spaceName1, string spaceName2)
            => string.Equals(NormalizeName(spaceName1), NormalizeName(spaceName2), StringComparison.Ordinal);
    }
}
