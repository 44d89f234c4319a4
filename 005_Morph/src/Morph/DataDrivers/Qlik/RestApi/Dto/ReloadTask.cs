/*
 * Holds a reduced task record read from JSON by Newtonsoft.Json: name, type, enabled flag,
 * timeout, retry count and run-time state, with no app or audit fields. Each key binds to a
 * property through its JsonProperty name. The nested "operational" object binds to the same
 * Operational type that QlikTaskDto uses.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class ReloadTask
    {

        /// <summary>
        /// Id is a string, so the id text is taken as it is, with no Guid parsing. Callers that
        /// need a Guid must parse it themselves and handle a bad value.
        /// </summary>
        private string id;

        /// <summary>
        /// Null when the key is absent. Otherwise it is filled exactly as in QlikTaskDto.
        /// </summary>
        private Operational operational;

        private string name;

        /// <summary>
        /// TaskType is a raw long rather than TaskTypeEnum, so a number is kept even when no enum
        /// member matches it. A text name in the JSON does not convert to it.
        /// </summary>
        private long taskType;

        private bool enabled;

        /// <summary>
        /// TaskSessionTimeout and MaxRetries are read as they come, with no range check, and an
        /// absent key leaves zero.
        /// </summary>
        private long taskSessionTimeout;

        private long maxRetries;

        /// <summary>
        /// Kept as a raw JSON token.
        /// </summary>
        private object privileges;

        public ReloadTask()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("id")]
        public string Id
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
        public long TaskType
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
    }

}
