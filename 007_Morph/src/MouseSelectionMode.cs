namespace Morph
{

    /// <summary>
    /// Mouse selection mode: either click or hover.
    /// </summary>
    internal enum MouseSelectionMode
    {
        /// <summary>
        /// Click is zero, so it is the default value.
        /// </summary>
        Click,
        Hover
    }

}
