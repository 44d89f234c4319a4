/*
 * Holds a task's run-time state, as found under a task's "operational" key: the result of its last
 * execution and when it runs next. Newtonsoft.Json binds both through their JsonProperty names.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class Operational
    {

        private System.Guid id;

        /// <summary>
        /// Filled as a nested TaskExecutionResult by the same serializer. A missing or null key
        /// leaves it null, so readers must check it first.
        /// </summary>
        private TaskExecutionResult lastExecutionResult;

        /// <summary>
        /// Nullable, so a JSON null or an absent key gives null instead of an error. Use HasValue
        /// to see whether a next run is set.
        /// </summary>
        private System.Nullable<System.DateTime> nextExecution;

        /// <summary>
        /// Holds a raw JSON token for callers to read.
        /// </summary>
        private object privileges;

        public Operational()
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

        [Newtonsoft.Json.JsonPropertyAttribute("lastExecutionResult")]
        public TaskExecutionResult LastExecutionResult
        {
            get
            {
                return this.lastExecutionResult;
            }
            set
            {
                this.lastExecutionResult = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("nextExecution")]
        public System.Nullable<System.DateTime> NextExecution
        {
            get
            {
                return this.nextExecution;
            }
            set
            {
                this.nextExecution = value;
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
