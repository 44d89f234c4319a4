using Morph.CSContracts.Localization;

namespace Morph
{
    /// <summary>
    /// The desktop's shared screen texts, localized by their names as the views' other texts are.
    /// </summary>
    internal static class TextConstants
    {
        /// <summary>
        /// The caption of the explorer home screen's computations view button; the screen appends the count, as in
        /// "Computations (3)", when there are any.
        /// </summary>
        public static string Computations => Localizer.Localize(nameof(Computations));
    }
}
