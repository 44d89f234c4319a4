/*
 * Describes one execution session of a task as it is carried in JSON. Each camelCase key maps
 * through a JsonProperty attribute onto a property backed by a private field. The ExecutingNode,
 * App and ReloadTask types tie the session to its node, app and reload task. The outcome of the
 * run nests inside it as a TaskExecutionResult. Values are stored exactly as the serializer or a
 * caller sets them, with no checks.
 */
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class TaskExecutionSessionInfo
    {
        private Guid id;

        /// <summary>
        /// The dates are nullable, so an absent or null JSON value leaves null rather than causing
        /// a deserialization error.
        /// </summary>
        private DateTime? createdDate;

        private DateTime? modifiedDate;

        private string modifiedByUserName;

        private ExecutingNode executingNode;

        private TaskExecutionResult executionResult;

        /// <summary>
        /// AbortAt follows the same nullable rule: null means the JSON gave no value.
        /// </summary>
        private DateTime? abortAt;

        /// <summary>
        /// Retries and AbortReason are plain longs, so a missing key reads back as 0. That result
        /// cannot be told apart from an explicit 0 in the JSON.
        /// </summary>
        private long retries;

        private long abortReason;

        private App app;

        /// <summary>
        /// User is a bare string, unlike the structured App and ReloadTask members next to it.
        /// </summary>
        private string user;

        private ReloadTask reloadTask;

        /// <summary>
        /// userSyncTask, externalProgramTask and privileges are typed as object, so their JSON is
        /// kept untyped and must be examined at run time.
        /// </summary>
        private object userSyncTask;

        private object externalProgramTask;

        private object privileges;

        private string schemaPath;

        /// <summary>
        /// The constructor sets nothing, so every reference property, ExecutionResult included,
        /// stays null until the JSON supplies it. Check for null before reaching into nested values
        /// such as ExecutionResult.Details.
        /// </summary>
        public TaskExecutionSessionInfo()
        {
        }

        [JsonProperty("id")]
        public Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDate
        {
            get
            {
                return this.createdDate;
            }
            set
            {
                this.createdDate = value;
            }
        }

        [JsonProperty("modifiedDate")]
        public DateTime? ModifiedDate
        {
            get
            {
                return this.modifiedDate;
            }
            set
            {
                this.modifiedDate = value;
            }
        }

        [JsonProperty("modifiedByUserName")]
        public string ModifiedByUserName
        {
            get
            {
                return this.modifiedByUserName;
            }
            set
            {
                this.modifiedByUserName = value;
            }
        }

        [JsonProperty("executingNode")]
        public ExecutingNode ExecutingNode
        {
            get
            {
                return this.executingNode;
            }
            set
            {
                this.executingNode = value;
            }
        }

        [JsonProperty("executionResult")]
        public TaskExecutionResult ExecutionResult
        {
            get
            {
                return this.executionResult;
            }
            set
            {
                this.executionResult = value;
            }
        }

        [JsonProperty("abortAt")]
        public DateTime? AbortAt
        {
            get
            {
                return this.abortAt;
            }
            set
            {
                this.abortAt = value;
            }
        }

        [JsonProperty("retries")]
        public long Retries
        {
            get
            {
                return this.retries;
            }
            set
            {
                this.retries = value;
            }
        }

        [JsonProperty("abortReason")]
        public long AbortReason
        {
            get
            {
                return this.abortReason;
            }
            set
            {
                this.abortReason = value;
            }
        }

        [JsonProperty("app")]
        public App App
        {
            get
            {
                return this.app;
            }
            set
            {
                this.app = value;
            }
        }

        [JsonProperty("user")]
        public string User
        {
            get
            {
                return this.user;
            }
            set
            {
                this.user = value;
            }
        }

        [JsonProperty("reloadTask")]
        public ReloadTask ReloadTask
        {
            get
            {
                return this.reloadTask;
            }
            set
            {
                this.reloadTask = value;
            }
        }

        [JsonProperty("userSyncTask")]
        public object UserSyncTask
        {
            get
            {
                return this.userSyncTask;
            }
            set
            {
                this.userSyncTask = value;
            }
        }

        [JsonProperty("externalProgramTask")]
        public object ExternalProgramTask
        {
            get
            {
                return this.externalProgramTask;
            }
            set
            {
                this.externalProgramTask = value;
            }
        }

        [JsonProperty("privileges")]
        public object Privileges
        {
            get
            {
                return this.privileges;
            }
            set
            {
                this.privileges = value;
            }
        }

        [JsonProperty("schemaPath")]
        public string SchemaPath
        {
            get
            {
                return this.schemaPath;
            }
            set
            {
                this.schemaPath = value;
            }
        }
    }
}
