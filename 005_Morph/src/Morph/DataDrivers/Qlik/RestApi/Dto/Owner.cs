/*
 * Holds the user who owns an app or stream, as referenced from AppFull and StreamFull: an id, a
 * user id, a user directory and a display name. Newtonsoft.Json binds each through its
 * JsonProperty name.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
    public class Owner
    {

        /// <summary>
        /// A non-nullable Guid, so a JSON null or a string that is not a Guid makes deserialization
        /// fail.
        /// </summary>
        private System.Guid id;

        /// <summary>
        /// UserId and UserDirectory are kept as two separate strings, and each is null when its key
        /// is missing.
        /// </summary>
        private string userId;

        private string userDirectory;

        private string name;

        /// <summary>
        /// Typed as object, so it holds whatever token the JSON gives (JObject, JArray or null).
        /// </summary>
        private object privileges;

        public Owner()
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

        [Newtonsoft.Json.JsonPropertyAttribute("userId")]
        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("userDirectory")]
        public string UserDirectory
        {
            get
            {
                return this.userDirectory;
            }
            set
            {
                this.userDirectory = value;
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
