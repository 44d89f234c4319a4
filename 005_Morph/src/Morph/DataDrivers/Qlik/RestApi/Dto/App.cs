/*
 * Holds the short form of an app record that Newtonsoft.Json reads from JSON, such as the object
 * under a task's "app" key. Each JSON key is bound to a property by the name in its JsonProperty
 * attribute. The public parameterless constructor lets the serializer create the object, and the
 * public setters let it fill each field. The nested "stream" key binds to this namespace's Stream
 * type.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    /// <summary>
    /// The value-type members (Guid, DateTime, bool and the enum) keep their default when their key
    /// is missing from the JSON. A missing key therefore reads the same as a key that holds the
    /// default value.
    /// </summary>
    public class App
    {

        private System.Guid id;

        private string name;

        private string appId;

        private System.DateTime publishTime;

        private bool published;

        private Stream stream;

        private string savedInProductVersion;

        private string migrationHash;

        private AppAvailabilityStatusEnum availabilityStatus;

        private object privileges;

        public App()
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

        [Newtonsoft.Json.JsonPropertyAttribute("appId")]
        public string AppId
        {
            get
            {
                return this.appId;
            }
            set
            {
                this.appId = value;
            }
        }

        /// <summary>
        /// PublishTime is a DateTime here, while AppFull uses DateTimeOffset for the same key. Any
        /// offset in the JSON text is not kept as its own part, so comparing the two types' publish
        /// times needs a conversion first.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("publishTime")]
        public System.DateTime PublishTime
        {
            get
            {
                return this.publishTime;
            }
            set
            {
                this.publishTime = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("published")]
        public bool Published
        {
            get
            {
                return this.published;
            }
            set
            {
                this.published = value;
            }
        }

        /// <summary>
        /// Stream resolves to the Stream class in this namespace, not System.IO.Stream. It carries
        /// only an id, a name and privileges, and it is null when the key is absent or null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("stream")]
        public Stream Stream
        {
            get
            {
                return this.stream;
            }
            set
            {
                this.stream = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("savedInProductVersion")]
        public string SavedInProductVersion
        {
            get
            {
                return this.savedInProductVersion;
            }
            set
            {
                this.savedInProductVersion = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("migrationHash")]
        public string MigrationHash
        {
            get
            {
                return this.migrationHash;
            }
            set
            {
                this.migrationHash = value;
            }
        }

        /// <summary>
        /// Newtonsoft.Json binds this from a number or from a string that names a member of
        /// AppAvailabilityStatusEnum. A string that names no member makes deserialization fail.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("availabilityStatus")]
        public AppAvailabilityStatusEnum AvailabilityStatus
        {
            get
            {
                return this.availabilityStatus;
            }
            set
            {
                this.availabilityStatus = value;
            }
        }

        /// <summary>
        /// Because the type is object, Newtonsoft.Json stores whatever JSON it finds here: a
        /// JObject for an object, a JArray for an array, or null. Callers must cast or query the
        /// token to read it.
        /// </summary>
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
