namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // Texts the desktop shows (each read off its name): the description of a summarize-into-group step (the
        // table's name follows), the link text of a catalog directory without a name, and the two ends of the
        // retry sentence the add-action panel shows around an error message.
        public const string Action_Summarize = "Summarize ";
        public const string Undefined = "Undefined";
        public const string Trying = "Trying ";
        public const string Again = " again";

        // The button of the computation parameter panel that opens the query of the item in the query window.
        public const string EditQueryButtonText = "Edit query";
    }
}
