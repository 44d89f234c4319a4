namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    #region Issue space settings

    /// <summary>
    /// Represents user customizable issue tracking settings for a space.
    /// </summary>
    public class IssueSpaceSettingsEntity {
        /// <summary>
        /// List of known issues.
        /// </summary>
        public List<IssueTypeEntity> IssueTypes { get; set; } = new();

        /// <summary>
        /// List of known issue states.
        /// </summary>
        public List<IssueStateEntity> IssueStates { get; set; } = new();

        /// <summary>
        /// Optionally set by updating client.
        /// This value is used in entity locking and concurrency related updates.
        /// This value is immutable, because it is set by the server, and should be treated this way by the client.
        /// Note that the etag will also be available in the headers.
        /// </summary>
        public string? ETag { get; set; }
    }
    #endregion
}
