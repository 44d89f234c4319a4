/*
 * Holds the full form of an app record, with audit dates, owner, tags, custom properties and file
 * details added to the fields that App carries. Newtonsoft.Json creates it through the
 * parameterless constructor and binds each key to a property through its JsonProperty name. The
 * nested Owner and Stream objects are filled the same way. Loosely typed members (custom
 * properties, tags and privileges) are left as raw JSON tokens for callers to read.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    /// <summary>
    /// Shares id, name, appId, published, stream, savedInProductVersion, migrationHash,
    /// availabilityStatus and privileges with App. Its PublishTime is a DateTimeOffset, so copying
    /// between the two types needs a date conversion.
    /// </summary>
    public class AppFull
    {

        private System.Guid id;

        /// <summary>
        /// DateTimeOffset keeps the offset written in the JSON text. A value ending in +02:00 reads
        /// back with that same two-hour offset instead of being moved to local time. A JSON null
        /// here stops deserialization with an error because the type is not nullable.
        /// </summary>
        private System.DateTimeOffset createdDate;

        private System.DateTimeOffset modifiedDate;

        private string modifiedByUserName;

        /// <summary>
        /// Each element becomes a JToken. An empty JSON array gives a zero-length array, while an
        /// absent or null key leaves the field null.
        /// </summary>
        private object[] customProperties;

        /// <summary>
        /// The "owner" object is filled into an Owner. The field is null when the key is absent or
        /// null, so check it before reading the user fields.
        /// </summary>
        private Owner owner;

        private string name;

        private string appId;

        /// <summary>
        /// SourceAppId and TargetAppId are non-nullable Guids. A JSON null or a string that is not
        /// a Guid makes deserialization fail, and an absent key leaves the field at default(Guid).
        /// </summary>
        private System.Guid sourceAppId;

        private System.Guid targetAppId;

        /// <summary>
        /// Read as a DateTimeOffset, unlike App.PublishTime, so the offset from the JSON is kept.
        /// </summary>
        private System.DateTimeOffset publishTime;

        private bool published;

        /// <summary>
        /// Has the same shape as CustomProperties: each element is a raw JToken, and the field is
        /// null when the key is missing.
        /// </summary>
        private object[] tags;

        private string description;

        private Stream stream;

        /// <summary>
        /// A long, so file sizes beyond the int range still fit. An absent key leaves zero.
        /// </summary>
        private long fileSize;

        /// <summary>
        /// Non-nullable like the other dates here, so a null last-reload time in the JSON fails
        /// deserialization rather than reading as empty.
        /// </summary>
        private System.DateTimeOffset lastReloadTime;

        /// <summary>
        /// Kept as the string from the JSON; nothing in this class fetches or decodes it.
        /// </summary>
        private string thumbnail;

        private string savedInProductVersion;

        private string migrationHash;

        private string dynamicColor;

        /// <summary>
        /// Bound like App.AvailabilityStatus, from a number or a matching member name.
        /// </summary>
        private AppAvailabilityStatusEnum availabilityStatus;

        /// <summary>
        /// Holds a raw JSON token (JObject, JArray or null) that callers must cast or query.
        /// </summary>
        private object privileges;

        /// <summary>
        /// Kept as the string read from the JSON, or null when absent.
        /// </summary>
        private string schemaPath;

        public AppFull()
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
        public System.DateTimeOffset CreatedDate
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
        public System.DateTimeOffset ModifiedDate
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
        public object[] CustomProperties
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

        [Newtonsoft.Json.JsonPropertyAttribute("owner")]
        public Owner Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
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

        [Newtonsoft.Json.JsonPropertyAttribute("sourceAppId")]
        public System.Guid SourceAppId
        {
            get
            {
                return this.sourceAppId;
            }
            set
            {
                this.sourceAppId = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("targetAppId")]
        public System.Guid TargetAppId
        {
            get
            {
                return this.targetAppId;
            }
            set
            {
                this.targetAppId = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("publishTime")]
        public System.DateTimeOffset PublishTime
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

        [Newtonsoft.Json.JsonPropertyAttribute("tags")]
        public object[] Tags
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

        [Newtonsoft.Json.JsonPropertyAttribute("description")]
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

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

        [Newtonsoft.Json.JsonPropertyAttribute("fileSize")]
        public long FileSize
        {
            get
            {
                return this.fileSize;
            }
            set
            {
                this.fileSize = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("lastReloadTime")]
        public System.DateTimeOffset LastReloadTime
        {
            get
            {
                return this.lastReloadTime;
            }
            set
            {
                this.lastReloadTime = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("thumbnail")]
        public string Thumbnail
        {
            get
            {
                return this.thumbnail;
            }
            set
            {
                this.thumbnail = value;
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

        [Newtonsoft.Json.JsonPropertyAttribute("dynamicColor")]
        public string DynamicColor
        {
            get
            {
                return this.dynamicColor;
            }
            set
            {
                this.dynamicColor = value;
            }
        }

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
