namespace Morph.Queries.Helpers
{
    /// <summary>
    /// Names the query builder's controls share.
    /// </summary>
    internal static class BuilderConstants
    {
        /// <summary>
        /// The drag data format under which a dragged column or expression carries its QueryBuilderItem (the
        /// columns list drags its items under the same name), beside the plain SQL text.
        /// </summary>
        public const string QueryBuilderItemFormat = "item";
    }
}
