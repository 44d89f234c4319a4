/*
 * Holds a task record read from JSON by Newtonsoft.Json, tying the task's own settings to the app
 * it works on and to its run-time state. The nested "app" object binds to App, with its Stream,
 * and "operational" binds to Operational, so one deserialize call fills the whole tree. Each key
 * maps to a property through its JsonProperty name. The parameterless constructor and public
 * setters let the serializer build and fill the object. Loosely typed members stay as raw JSON
 * tokens.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    /// <summary>
    /// Id is a Guid here, while ReloadTask takes it as a string. A non-Guid id string fails here
    /// but is accepted by ReloadTask.
    /// </summary>
    public class QlikTaskDto
    {

        private System.Guid id;

        /// <summary>
        /// CreatedDate and ModifiedDate are DateTime, not DateTimeOffset as in AppFull and
        /// StreamFull, so any offset in the JSON is not kept separately. A JSON null for either
        /// fails deserialization.
        /// </summary>
        private System.DateTime createdDate;

        private System.DateTime modifiedDate;

        private string modifiedByUserName;

        /// <summary>
        /// Each element is a raw JToken. An empty JSON array gives an empty list, and an absent or
        /// null key leaves the field null.
        /// </summary>
        private System.Collections.Generic.List<object> customProperties;

        /// <summary>
        /// Null when "app" is absent or null. App.Stream inside it can also be null, so chained
        /// reads need checks at each level.
        /// </summary>
        private App app;

        private bool isManuallyTriggered;

        /// <summary>
        /// Null when the key is missing. Its NextExecution is nullable and its LastExecutionResult
        /// may be null, so check each before use.
        /// </summary>
        private Operational operational;

        private string name;

        /// <summary>
        /// Binds from a number or from a string naming a TaskTypeEnum member, whereas ReloadTask
        /// keeps the raw long.
        /// </summary>
        private TaskTypeEnum taskType;

        private bool enabled;

        /// <summary>
        /// TaskSessionTimeout and MaxRetries are kept as the raw long values read. Nothing in this
        /// class checks their range, so zero or negative values pass through as they arrive.
        /// </summary>
        private long taskSessionTimeout;

        private long maxRetries;

        /// <summary>
        /// Has the same shape as CustomProperties: a list of raw JTokens, or null.
        /// </summary>
        private System.Collections.Generic.List<object> tags;

        /// <summary>
        /// Holds a raw JSON token for callers to cast or query.
        /// </summary>
        private object privileges;

        /// <summary>
        /// Kept as the string from the JSON, or null when absent.
        /// </summary>
        private string schemaPath;

        public QlikTaskDto()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("id")]
        public System.Guid Id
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

        [Newtonsoft.Json.JsonPropertyAttribute("createdDate")]
        public System.DateTime CreatedDate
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

        [Newtonsoft.Json.JsonPropertyAttribute("modifiedDate")]
        public System.DateTime ModifiedDate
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

        [Newtonsoft.Json.JsonPropertyAttribute("modifiedByUserName")]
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

        [Newtonsoft.Json.JsonPropertyAttribute("customProperties")]
        public System.Collections.Generic.List<object> CustomProperties
        {
            get
            {
                return this.customProperties;
            }
            set
            {
                this.customProperties = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("app")]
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

        [Newtonsoft.Json.JsonPropertyAttribute("isManuallyTriggered")]
        public bool IsManuallyTriggered
        {
            get
            {
                return this.isManuallyTriggered;
            }
            set
            {
                this.isManuallyTriggered = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("operational")]
        public Operational Operational
        {
            get
            {
                return this.operational;
            }
            set
            {
                this.operational = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("name")]
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("taskType")]
        public TaskTypeEnum TaskType
        {
            get
            {
                return this.taskType;
            }
            set
            {
                this.taskType = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("enabled")]
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("taskSessionTimeout")]
        public long TaskSessionTimeout
        {
            get
            {
                return this.taskSessionTimeout;
            }
            set
            {
                this.taskSessionTimeout = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("maxRetries")]
        public long MaxRetries
        {
            get
            {
                return this.maxRetries;
            }
            set
            {
                this.maxRetries = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("tags")]
        public System.Collections.Generic.List<object> Tags
        {
            get
            {
                return this.tags;
            }
            set
            {
                this.tags = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("privileges")]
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

        [Newtonsoft.Json.JsonPropertyAttribute("schemaPath")]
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
