namespace Morph.CSContracts
{
    public static partial class Constants
    {
        public const string XLS_FILE_EXTENSION_DOT = ".xls";
    }
}
