/*
 * Holds the full form of a stream record, adding audit dates, the owning user, tags, custom
 * properties and a schema path to the id and name that Stream carries. Newtonsoft.Json builds it
 * with the parameterless constructor and binds each key through its JsonProperty name. The nested
 * Owner is filled the same way. Loosely typed arrays and privileges are left as raw JSON tokens
 * for callers.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    /// <summary>
    /// It shares no base type with Stream, so code that holds one cannot take the other. Any
    /// conversion between them has to copy the fields.
    /// </summary>
    public class StreamFull
    {

        private System.Guid id;

        /// <summary>
        /// CreatedDate and ModifiedDate keep the offset written in the JSON. A JSON null for either
        /// fails deserialization because DateTimeOffset is not nullable.
        /// </summary>
        private System.DateTimeOffset createdDate;

        private System.DateTimeOffset modifiedDate;

        private string modifiedByUserName;

        /// <summary>
        /// CustomProperties and Tags hold raw JTokens. An empty JSON array gives a zero-length
        /// array, and a missing key leaves null.
        /// </summary>
        private object[] customProperties;

        /// <summary>
        /// Null when "owner" is absent or null, so check it before reading the user's name or
        /// directory.
        /// </summary>
        private Owner owner;

        private string name;

        private object[] tags;

        /// <summary>
        /// Typed as object, so it holds whatever token the JSON gives.
        /// </summary>
        private object privileges;

        /// <summary>
        /// Kept as the string read, or null when absent.
        /// </summary>
        private string schemaPath;

        public StreamFull()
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
