using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Represents a serialized collection with a specified item type.
    /// </summary>
    public abstract class WorkflowPayloadCollectionDto<T>
	{
        /// <summary>
        /// Contains the flag indicating that the collection has been truncated. This means that server has limited the maximum length of the collection and removed some part of the data from the sequence.
        /// </summary>
        [JsonProperty("collectionTruncated")]
        public bool CollectionTruncated { get; set; }
        
        /// <summary>
        /// Contains number of items stored in the Values array.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }
        
        /// <summary>
        /// Contains total number of deserialized items in the parent collection.
        /// </summary>
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
        
        /// <summary>
        /// Contains error information if the collection could not be deserialized.
        /// </summary>
        [JsonProperty("error")]
        public EventPayloadErrorDto Error { get; set; }

        /// <summary>
        /// Contains collection values.
        /// </summary>
        [JsonProperty("values")]
        public T[] Values { get; set; } = new T[0];
	}
}
