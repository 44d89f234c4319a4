/*
 * Holds one detail entry of a task execution result: an id, a typed kind, a message and the time
 * it was created. Newtonsoft.Json binds each key through its JsonProperty name.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class Detail
    {

        private System.Guid id;

        /// <summary>
        /// The JSON key is "detailsType", with the s, and the attribute string must keep it
        /// exactly. Renaming the property is safe only while the attribute is left unchanged.
        /// </summary>
        private ExecutionResultDetailTypeEnum detailsType;

        private string message;

        /// <summary>
        /// A non-nullable DateTime, so a JSON null fails deserialization rather than leaving the
        /// field empty.
        /// </summary>
        private System.DateTime detailCreatedDate;

        /// <summary>
        /// Holds a raw JSON token for callers to cast or query.
        /// </summary>
        private object privileges;

        public Detail()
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

        [Newtonsoft.Json.JsonPropertyAttribute("detailsType")]
        public ExecutionResultDetailTypeEnum DetailsType
        {
            get
            {
                return this.detailsType;
            }
            set
            {
                this.detailsType = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("message")]
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("detailCreatedDate")]
        public System.DateTime DetailCreatedDate
        {
            get
            {
                return this.detailCreatedDate;
            }
            set
            {
                this.detailCreatedDate = value;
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
