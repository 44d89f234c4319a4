namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Extra data attached to a result.
    /// </summary>
    public sealed class ResultMetadata
    {
        /// <summary>
        /// Null when the result has no child result.
        /// </summary>
        public string? ChildResultId { get; set; }

        public ResultMetadata()
        { }
    }
}
