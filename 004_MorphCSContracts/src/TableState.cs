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
        Maximized
    }
}
