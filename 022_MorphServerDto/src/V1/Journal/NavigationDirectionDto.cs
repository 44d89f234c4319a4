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
        /// The first page from the newest records down, as the journal controllers name it (the
        /// query builder reads Backward from the newest records).
        /// </summary>
        Topdown = Backward,

        /// <summary>
        /// The next page of a listing shown newest first (read Backward, as the query builder does).
        /// </summary>
        NEXT = Backward,

        /// <summary>
        /// The first page read Backward.
        /// </summary>
        BackwardFirstPage = Backward
    }
}
