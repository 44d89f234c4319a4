namespace App {
    /// <summary>
    /// Left/right placement.
    /// </summary>
    internal enum PanelSide
    {
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Where the interface is opened from.
    /// </summary>
    public enum UiSurface
    {
        ErrorsDialog,
        Sidebar,
        Launcher
    }

    internal enum SortDirection
    {
        Up = 0,
        Down = 1
    }

    /// <summary>
    /// Which parameters are in scope.
    /// </summary>
    public enum ParameterScope
    {
        /// <summary>
        /// Normal.
        /// </summary>
        Normal,
        /// <summary>
        /// Parameters only.
        /// </summary>
        ParametersOnly,
        /// <summary>
        /// Parameters except current.
        /// </summary>
        ParametersExceptCurrent
    }
}
