namespace App.Views
{
    /// <summary>
    /// The texts of the error window (ErrorDialog): its default title and message and the labels of the exception
    /// details. They go through the Localizer, which gives a translation where the loaded resources hold one.
    /// </summary>
    internal static class CoreStringResources
    {
        public static string MISC_ERROR => "Error";

        public static string UTIL_ERROR => "An error occurred.";

        public static string UTIL_EXCEPTION_REP_TYPE => "Type: ";

        public static string UTIL_EXCEPTION_REP_STACKTRACE => "Stack trace:";

        public static string UTIL_EXCEPTION_REP_INNER_EXEC => "Inner exception:";
    }
}
