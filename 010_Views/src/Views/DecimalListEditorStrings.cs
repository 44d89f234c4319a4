namespace Views
{
    /// <summary>
    /// Texts of the decimal list editor's add button (a resource class the tree does not hold; each text is read off
    /// its name).
    /// </summary>
    internal static class Rs
    {
        public const string CmdAddExist = "Add";
    }

    /// <summary>
    /// Texts of the decimal list editor's rows and of its paste from the clipboard (a resource class the tree does
    /// not hold; each text is read off its name, the X and Qty in a name being the values given).
    /// </summary>
    internal static class _Rs
    {
        public const string ListRemoveThisItem = "Remove this item from the list";
        public const string ProcessingPleaseWait = "Processing, please wait...";
        public const string ClipboardContainsNoData = "The clipboard contains no data.";
        public const string PastedItemsNotDecimalsSoCannotPaste = "The pasted items are not decimals, so they cannot be pasted.";
        public const string AddedDecimal = "has been added";
        public const string ValuesHaveBeenAdded = "have been added";
        public const string Df2pDecimal = "decimal";
        public const string ProblemOccurredPasting = "A problem occurred while pasting: ";

        public static string PleaseProvideValueForX(string x)
        {
            return "Please provide a value for " + x + ".";
        }

        public static string OnlyFirstXDecimalsProcessed(int x)
        {
            return "Only the first " + x + " decimals have been processed.";
        }

        public static string CannotPasteDecimalsAsExceedMax(int max)
        {
            return "The decimals cannot be pasted, as they would exceed the maximum of " + max + ".";
        }

        public static string OnlyFirstQtyItemsOutOfXProcessed(string qty, string added, int x)
        {
            return "Only the first " + qty + " " + added + ", out of a maximum of " + x + ".";
        }
    }
}

namespace Views
{
    /// <summary>
    /// Names of the images the decimal list editor's buttons load through ResourceLoader.GetImage (a class the tree
    /// does not hold; each name is read off the constant's name).
    /// </summary>
    internal static class IconPath
    {
        public const string ADD_BLACK = "add_black";
        public const string COMMON_DELETE_ROW = "common_delete_row";
    }
}
