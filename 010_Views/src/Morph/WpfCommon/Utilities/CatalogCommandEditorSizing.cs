namespace Morph.WpfCommon.Utilities
{
    /// <summary>
    /// The resize the catalog metric editors ask for after they show or hide controls.
    /// </summary>
    internal static class CatalogCommandEditorSizing
    {
        /// <summary>
        /// Fits the editor's container to the editor's new content, as the other catalog command editors do
        /// (GetActionContainer().Resize()) after a change of visibility.
        /// </summary>
        public static void ResizeToScreen(this CatalogCommandControl2 editor) => editor.GetActionContainer().Resize();
    }
}
