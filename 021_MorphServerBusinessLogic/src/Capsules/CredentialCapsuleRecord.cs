using System;

namespace Morph.Server.BusinessLogic.Capsules
{
    /// <summary>
    /// One stored per-user credential capsule.
    /// </summary>
    public sealed class CredentialCapsuleRecord
    {
        /// <summary>SharedConnector.Id the capsule belongs to.</summary>
        public Guid ConnectorId { get; set; }

        /// <summary>Stable identity for the user inside the space (UserAccount id).</summary>
        public string UserAccountId { get; set; } = "";

        /// <summary>Capsule DTO schema version.</summary>
        public string CapsuleSchemaVersion { get; set; } = "";

        /// <summary>Fingerprint of the underlying connector's credential auth shape.</summary>
        public string AuthShapeFingerprint { get; set; } = "";

        /// <summary>Encrypted blob containing the serialized capsule DTO.</summary>
        public byte[] EncryptedPayload { get; set; } = Array.Empty<byte>();

        /// <summary>Optimistic-concurrency row version.</summary>
        public long RowVersion { get; set; }

        /// <summary>Creation timestamp (UTC).</summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>Last-update timestamp (UTC).</summary>
        public DateTime UpdatedUtc { get; set; }
    }
}
