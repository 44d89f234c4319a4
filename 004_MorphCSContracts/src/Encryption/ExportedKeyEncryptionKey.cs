using System;
using Newtonsoft.Json;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// A vault master key in portable form (a JSON file): the key encrypted under a password (Key), its thumbprint
    /// and its metadata. Made by <see cref="KeyEncryptionKey.Export"/>, read by <see cref="KeyEncryptionKey.Import"/>.
    /// </summary>
    public sealed class ExportedKeyEncryptionKey
    {
        [JsonProperty("thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// The serialized <see cref="EncryptedContainer"/> of the key bytes, encrypted under the export password.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// An empty text gives an empty key (Key null), which callers reject.
        /// </summary>
        public static ExportedKeyEncryptionKey FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ExportedKeyEncryptionKey>(json ?? string.Empty) ?? new ExportedKeyEncryptionKey();
        }
    }
}
