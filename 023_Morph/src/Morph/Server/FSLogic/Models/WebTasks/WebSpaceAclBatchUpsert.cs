using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The web users of a batch: their emails and the role each gets.
    /// </summary>
    [Serializable]
    public sealed class BatchAddWebSpaceAclEmailData
    {
        public BatchAddWebSpaceAclEmailData(string[] emails, WebSpaceAclRole role)
        {
            this.emails = emails;
            this.role = role;
        }

        // ReSharper disable InconsistentNaming
        public string[] emails { get; }

        public WebSpaceAclRole role { get; }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// Adds web users to a space's web space by their emails, or changes the role of those already there.
    /// </summary>
    [Serializable]
    public sealed class BatchUpsertWebSpaceAclEmail
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;
        internal BatchAddWebSpaceAclEmailData data;
        // ReSharper restore InconsistentNaming

        public BatchUpsertWebSpaceAclEmail(string spaceName, BatchAddWebSpaceAclEmailData data)
        {
            this.spaceName = spaceName;
            this.data = data;
        }

        public string SpaceName => spaceName;
        public BatchAddWebSpaceAclEmailData Data => data;
    }

    /// <summary>
    /// What a batch of web users by email came to: how many were added or changed, how many were given twice
    /// and skipped, and the emails the gateway refused with its messages.
    /// </summary>
    [Serializable]
    public sealed class BatchUpsertWebSpaceAclEmailResult
    {
        // ReSharper disable InconsistentNaming
        internal int succeeded;
        internal int duplicatesSkipped;
        internal BatchUpsertWebSpaceAclEmailError[] validationErrors;
        // ReSharper restore InconsistentNaming

        public BatchUpsertWebSpaceAclEmailResult(int succeeded, int duplicatesSkipped, BatchUpsertWebSpaceAclEmailError[] validationErrors)
        {
            this.succeeded = succeeded;
            this.duplicatesSkipped = duplicatesSkipped;
            this.validationErrors = validationErrors ?? Array.Empty<BatchUpsertWebSpaceAclEmailError>();
        }
    }

    /// <summary>
    /// An email of a batch that the gateway refused, with its messages.
    /// </summary>
    [Serializable]
    public sealed class BatchUpsertWebSpaceAclEmailError
    {
        // ReSharper disable InconsistentNaming
        internal string email;
        internal string[] messages;
        // ReSharper restore InconsistentNaming

        public BatchUpsertWebSpaceAclEmailError(string email, string[] messages)
        {
            this.email = email;
            this.messages = messages;
        }
    }
}
