namespace Morph.Workflow.ActionCatalog
{
    /// <summary>
    /// The state an action type gets in the add action panel: shown normally, marked as a
    /// favorite, or hidden.
    /// </summary>
    internal enum ActionItemState
    {
        Normal,
        Favorite,
        Hidden
    }
}
