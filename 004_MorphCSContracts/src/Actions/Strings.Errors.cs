namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the errors dialog (a resource class the tree does not hold; each text is read off its name and the
    /// way the dialog joins it with the counts).
    /// </summary>
    public static partial class Strings
    {
        public const string CriticalError = "Critical error";
        public const string Errors = "Errors";
        public const string ModuleContainsErrors = "The module contains ";
        public const string Because = " because of which it cannot be calculated.";
        public const string Warnings = "Warnings (";
        public const string TooltipsPresentMax1 = "Only the first 99 warnings are listed; ";
        public const string TooltipsPresentMax2 = " more are not shown.";
        public const string ViewTheWarningsIndicated = "The module was calculated with ";
        public const string ViewTheWarningsIndicated2 = "; see the";
        public const string ViewTheWarningsIndicated3 = " They are listed below.";

        // The unhandled-exception window's (010 Views.ErrorDialog) title and header when its caller gives none.
        public const string UnhandledException = "Unhandled exception";
        public const string AnUnhandledExceptionHasOccured = "An unhandled exception has occurred.";
    }
}
