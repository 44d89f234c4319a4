/*
 * Holds the short form of a stream record, as nested in App and AppFull: an id, a name and
 * privileges. It is this namespace's type, not System.IO.Stream, and Newtonsoft.Json fills it
 * through the JsonProperty names.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class Stream
    {

        private System.Guid id;

        private string name;

        /// <summary>
        /// Holds a raw JSON token (JObject, JArray or null).
        /// </summary>
        private object privileges;

        public Stream()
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
