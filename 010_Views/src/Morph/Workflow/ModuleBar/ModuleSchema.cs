namespace Morph.Workflow.ModuleBar
{
    /// <summary>
    /// The clipboard format under which the module bar copies a module (its saved XML) and looks for one to paste.
    /// </summary>
    internal static class ModuleSchema
    {
        public const string SerializableFormat = "Morph.Module";
    }
}
