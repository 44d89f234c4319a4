using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    /// <summary>
    /// Error body from an OAuth endpoint; "error" must be present or deserialization throws, which
    /// triggers the fallback path.
    /// </summary>
    public class OpenIdTokenError
    {
        /// <summary>
        /// An error code string that can y use to classify types of errors that occur and to react to errors
        /// </summary>
        [JsonProperty("error", Required = Required.Always)]
        public string Error { get; set; }

        /// <summary>
        /// A specific error message that can help a developer identify the root cause of an authentication error.
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
