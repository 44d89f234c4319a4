namespace Morph.CSContracts
{
    ///<summary>
    /// State of the table and its control box
    ///</summary>
    public enum TableState
    {
        /// <summary>
        /// Normal is zero, so an unset state defaults to it.
        /// </summary>
        Normal,
        Minimized,
        Maximized,

        // The states the desktop's workspace sets on a table box beside its size (the workflow editor's table,
        // diagram and work area controls set and compare them); none of them is saved with the project.
        Active,
        Selected,
        Hidden,
        Sandbox,
        Clutter,
        Initialised,
        MaximizedForAnalysis,
        // A table the navigation keeps in analysis mode when it is reached (after the last).
        Temporary,
        // Minimized under the name the cross table view reads (the box shows its placeholder in place of the grid)
        Collapsed = Minimized
    }
}
