using Morph.CSContracts.Localization;

namespace Morph
{
    /// <summary>
    /// Texts of the desktop that code names by a property: the tool tips of the cell edit bar's expand button,
    /// which tell what a click gives (back to the one-line box, or the box over several lines).
    /// </summary>
    internal static class ProductInformation
    {
        public static string TxtDialogViewNormalText => Localizer.Localize("Normal view");

        public static string TxtDialogViewMultiText => Localizer.Localize("Multi-line view");
    }
}
