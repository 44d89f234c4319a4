using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Deployment settings where null means not set, so Combine can layer overrides onto defaults.
    /// </summary>
    public class LambdaSettings
    {
        /// <summary>
        /// The S3 bucket name of the Lambda function’s deployment package.
        /// </summary>
        public string S3Bucket { get; set; }

        // The function within the ZIP file identified by S3Key that Lambda calls to start execution.
        public string Handler { get; set; }

        /// <summary>
        /// The memory allocated to the lambda function.
        /// </summary>
        public int? MemorySize { get; set; }

        /// <summary>
        /// The Amazon Resource Name (ARN) of the IAM role that Lambda assumes when it executes your function to access any other Amazon Web Services (AWS) resources.
        /// </summary>
        public string Role { get; set; }

        // The version of the Lambda runtime that executes your function.
        public string Runtime { get; set; }

        /// <summary>
        /// The number of seconds before the lambda times out
        /// </summary>
        public int? TimeoutSeconds { get; set; }


        /// <summary>
        /// Kept as a string, so a null value counts as unset in Combine.
        /// </summary>
        public string IsDebug { get; set; }
        /// <summary>
        /// Optionally name the Cloud Watch Log Group
        /// </summary>
        public string CloudWatchGroup { get; set; }

        /// <summary>
        /// Array order is kept as given.
        /// </summary>
        public string[] ApiGatewayPath { get; set; }

        /// <summary>
        /// Copies each field of overrideSettings that is set onto this instance, so null or unset
        /// override fields keep the current value. An override can set a value but never clear one
        /// back to null. overrideSettings must not be null.
        /// </summary>
        public void Combine(LambdaSettings overrideSettings)
        {
            if (overrideSettings.S3Bucket != null)
            {
                this.S3Bucket = overrideSettings.S3Bucket;
            }
            if (overrideSettings.Handler != null)
            {
                this.Handler = overrideSettings.Handler;
            }
            if (overrideSettings.MemorySize.HasValue)
            {
                this.MemorySize = overrideSettings.MemorySize;
            }
            if (overrideSettings.Role != null)
            {
                this.Role = overrideSettings.Role;
            }
            if (overrideSettings.Runtime != null)
            {
                this.Runtime = overrideSettings.Runtime;
            }
            if (overrideSettings.TimeoutSeconds.HasValue)
            {
                this.TimeoutSeconds = overrideSettings.TimeoutSeconds;
            }
            if (overrideSettings.IsDebug != null)
            {
                this.IsDebug = overrideSettings.IsDebug;
            }
            if (overrideSettings.CloudWatchGroup != null)
            {
                this.CloudWatchGroup = overrideSettings.CloudWatchGroup;
            }
            if (overrideSettings.ApiGatewayPath != null)
            {
                // The array reference is taken, not copied, so later changes to the override's
                // array also show up here.
                this.ApiGatewayPath = overrideSettings.ApiGatewayPath;
            }
        }
    }
}
