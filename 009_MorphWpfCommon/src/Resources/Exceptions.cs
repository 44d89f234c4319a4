namespace Morph.Wpf.Common.Resources
{
    /// <summary>
    /// Texts the desktop shows where what a panel works on cannot be used: the report table view panel's status
    /// when its table is gone or has no valid output.
    /// </summary>
    internal static class Exceptions
    {
        public static string TableNoLongerExists => Morph.CSContracts.Localization.Localizer.Localize("The table no longer exists.");

        public static string TableOutputNotValid => Morph.CSContracts.Localization.Localizer.Localize("The table's output is not valid. Run the table first.");
    }
}
