/*
 * Holds the outcome of one task execution as Newtonsoft.Json reads or writes it. Each public
 * property is a plain get/set over a private field, and its JsonProperty attribute names the JSON
 * key. No property checks or computes anything. TaskExecutionSessionInfo nests an instance of this
 * class as its ExecutionResult.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class TaskExecutionResult
    {
        private Guid id;

        private string executingNodeName;

        private ExecutionResultStatusEnum status;

        /// <summary>
        /// The start and stop times are nullable, so an absent or null JSON value leaves them null
        /// without an error. The non-nullable fields keep their type defaults when their key is
        /// missing.
        /// </summary>
        private DateTime? startTime;

        private DateTime? stopTime;

        private long duration;

        private Guid fileReferenceId;

        private bool scriptLogAvailable;

        private List<Detail> details;

        /// <summary>
        /// Privileges is typed as object, so whatever JSON sits under privileges is held in
        /// Newtonsoft's untyped form and must be inspected at run time.
        /// </summary>
        private object privileges;

        /// <summary>
        /// Details starts as an empty list, so it is not null when the JSON has no details key. An
        /// explicit null under that key still replaces the list with null.
        /// </summary>
        public TaskExecutionResult()
        {
            this.Details = new List<Detail>();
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

        [JsonProperty("executingNodeName")]
        public string ExecutingNodeName
        {
            get
            {
                return this.executingNodeName;
            }
            set
            {
                this.executingNodeName = value;
            }
        }

        /// <summary>
        /// A string status must match a member name of ExecutionResultStatusEnum, or Newtonsoft
        /// rejects it during deserialization.
        /// </summary>
        [JsonProperty("status")]
        public ExecutionResultStatusEnum Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        [JsonProperty("startTime")]
        public DateTime? StartTime
        {
            get
            {
                return this.startTime;
            }
            set
            {
                this.startTime = value;
            }
        }

        [JsonProperty("stopTime")]
        public DateTime? StopTime
        {
            get
            {
                return this.stopTime;
            }
            set
            {
                this.stopTime = value;
            }
        }

        [JsonProperty("duration")]
        public long Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
            }
        }

        /// <summary>
        /// This key ends in an uppercase ID, unlike the camelCase keys around it. Serialization
        /// writes the key exactly as it is spelled here.
        /// </summary>
        [JsonProperty("fileReferenceID")]
        public Guid FileReferenceId
        {
            get
            {
                return this.fileReferenceId;
            }
            set
            {
                this.fileReferenceId = value;
            }
        }

        [JsonProperty("scriptLogAvailable")]
        public bool ScriptLogAvailable
        {
            get
            {
                return this.scriptLogAvailable;
            }
            set
            {
                this.scriptLogAvailable = value;
            }
        }

        [JsonProperty("details")]
        public List<Detail> Details
        {
            get
            {
                return this.details;
            }
            set
            {
                this.details = value;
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
    }
}
