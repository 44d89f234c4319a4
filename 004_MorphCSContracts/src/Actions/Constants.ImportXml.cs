namespace Morph.CSContracts
{
    /// <summary>
    /// The messages of the XML import editor (010 ImportXmlActionControl) under its path and column lists, each read
    /// off its name and the way the editor joins it: StrFileErrors takes the error text (ending with a full stop) as
    /// its placeholder, and the error text stands between StrErrorsStart and StrErrorsEnd.
    /// </summary>
    public static partial class Constants
    {
        public const string StrEnterFileToLoadPaths = "Enter the file to load its paths.";
        public const string StrFileErrors = "File errors: {0}";
        public const string StrNoColumnsCheckSelectedPath = "No columns found. Check the selected path.";
        public const string StrErrorsStart = "Errors: ";
        public const string StrErrorsEnd = " Check the selected path.";
    }
}
