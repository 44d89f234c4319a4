namespace Morph.Engine
{
    internal static class ExceptionMessages
    {
        // The tree has no text of these; they are the tree's messages for the same cases (004 AnonymizeHashAction, 015 ColumnActions).
        internal static string ProjectionActions_InvalidSetOfFields => "No column names have been specified";
        internal static string Action_CannotPositionFieldAfterMissingAnotherField => "Column %s (target of position specifier) does not exist";
    }
}
