namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// The direction the of the navigation, either backwards or forwards.
    /// </summary>
    public enum NavigationDirectionDto
    {
        /// <summary>
        /// The navigation direction is forwards i.e. getting older.
        /// </summary>
        Forward = 1,

        /// <summary>
        /// The navigation direction is backwards i.e. getting newer.
        /// </summary>
        Backward = 2,

        /// <summary>
        /// The next page, the name the space tasks journal reads (forwards).
        /// </summary>
        NEXT = Forward
    }
}
