using System;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public abstract class UploadConsumerDefinition {
    public class Task : UploadConsumerDefinition {
        public FSLogic.Models.IServerSpace Space { get; set; }
        public Guid TaskId { get; set; }
    }

    public class CatalogItem : UploadConsumerDefinition {
        public FSLogic.Models.IServerSpace Space { get; set; }
        public Guid CatalogEntityId { get; set; }
    }

    public class WebTask : UploadConsumerDefinition {
        public FSLogic.Models.IServerSpace Space { get; set; }
        public FSLogic.Models.WebTasks.GatewayWebTaskExecutionFqn ExecutionFqn { get; set; }
        
        /// <summary>
        /// Cached execution details to avoid log query races.
        /// Contains encrypted parameters and the computed public key hash.
        /// </summary>
        public Execution CachedExecution { get; set; } = null;
        
        /// <summary>
        /// Represents cached gateway web task execution details needed for ML pulling.
        /// </summary>
        public class Execution {
            /// <summary>
            /// SHA256 hash of the caller's public key (to find the executor from log)
            /// </summary>
            public string PublicKeyHash { get; set; }
            
            /// <summary>
            /// Encrypted parameters (to extract ML pull info from)
            /// </summary>
            public byte[]? EncryptedParameters { get; set; }
            
            /// <summary>
            /// AES encryption key used for payload of this web task, for decrypting the web task parameters.
            /// </summary>
            public byte[]? PayloadEncryptionKey { get; set; }
        }
    }
}
