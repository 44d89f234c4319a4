/*
 * Record of one WebTask run by a user in a web space. It holds the run's state and its expiry, the
 * encrypted parameters with key material, an ETag and the creation date.
 */
using System;
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels.WebTask
{
    /// <summary>
    /// Models a WebTask execution
    /// </summary>
    public class WebTaskExecutionDto
    {
        public string Id { get; set; }

        public string UserEmail { get; set; }

        public string WebSpaceId { get; set; }

        public string WebTaskId { get; set; }

        public string WebTaskName { get; set; }

        public ExecutionState State { get; set; }

        public string StateDetails { get; set; }

        /// <summary>
        /// Non-nullable, so it reads DateTime.MinValue when never set.
        /// </summary>
        public DateTime StateExpiresAt { get; set; }

        public byte[] EncryptedParameters { get; set; }

        public byte[] PayloadEncryptionKey { get; set; }

        public string PublicKeyHash { get; set; }

        /// <summary>
        /// Private, so only code inside this class can reach it.
        /// </summary>
        private Dictionary<string, ParametersFormDto> InputActions { get; set; }

        public string ETag { get; set; }

        public DateTime CreationDate { get; set; }
    }
}
