/*
 * Holds a node reference with only an id and privileges, bound from JSON by Newtonsoft.Json
 * through the JsonProperty names.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class ExecutingNode
    {

        /// <summary>
        /// The JSON must hold a Guid-shaped string here, or deserialization fails.
        /// </summary>
        private System.Guid id;

        /// <summary>
        /// Kept as a raw JSON token.
        /// </summary>
        private object privileges;

        public ExecutingNode()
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
