namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Texts the match editor (MatchTransformationControl.xaml.cs) names its fields and its notes by: each text is read
    /// off its name, the field names as the editor's page labels them ("Column", "Lookup table", "Lookup column").
    /// </summary>
    internal static class MatchTransformationTexts
    {
        public const string Column = "Column";
        public const string LookupTable = "Lookup table";
        public const string LookupColumn = "Lookup column";
        public const string DefaultValue = "Default value";
        public const string MatchTransformation = "match";

        public const string LookupTableIsNotSetWhereExactlyOneAreAvailableForLookup =
            "The lookup table is not set, and exactly one table is available for the lookup.";
        public const string LookupTableMustBeSelected = "The lookup table must be selected.";
        public const string LookupTableIsNotCalculatedYet = "The lookup table is not calculated yet.";

        /// <summary>
        /// The note appended when the editor's first input is not calculated; name is the action's display name.
        /// </summary>
        public static string PreviousBlockHasNotBeenRunYet(string name) =>
            $"The block before {name} has not been run yet.";
    }
}
