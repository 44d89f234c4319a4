namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Validation messages of the project's nodes (the server task parameters of an action).
    /// </summary>
    public static class ProjectNodeErrorResources
    {
        public const string MorphServerTask_Parameter_must_have_name = "Every parameter of the server task must have a name.";
    }
}
