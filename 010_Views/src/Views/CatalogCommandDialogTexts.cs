namespace Views
{
    /// <summary>
    /// Texts of the catalog command dialog (Views.CatalogCommandDialog): its title's mode and the value header of its
    /// parameter list (a resource class the tree does not hold; each text is read off its name).
    /// </summary>
    internal static class Tokens
    {
        public const string Edit = "Edit";
        public const string Add = "Add";
        public const string RunParameters = "Run parameters";
        public const string Parameters = "Parameters";
    }

    /// <summary>
    /// The catalog command dialog's note for a module target when no module command is set up (a resource class the
    /// tree does not hold; the text is read off its name).
    /// </summary>
    internal static class Prompts
    {
        public const string NoSpecialTargetNamesHavebeenConfigured = "No special target names have been configured.";
    }
}
