using Newtonsoft.Json;

namespace Morph.DataDrivers.Pipedrive.Model
{
    /// <summary>
    /// The answer of a Pipedrive v1 call: "success", the "data" and, for lists, "additional_data" with the
    /// pagination.
    /// </summary>
    public class PipedriveResponseContainer<TData>
    {
        public bool success { get; set; }
        public TData data { get; set; }
        public AdditionalData additional_data { get; set; }
    }

    /// <summary>
    /// The "pagination" of a list answer.
    /// </summary>
    public class PaginationInfo
    {
        [JsonProperty("start")]
        public long Start { get; set; }
        [JsonProperty("limit")]
        public long Limit { get; set; }
        [JsonProperty("more_items_in_collection")]
        public bool MoreItemsInCollection { get; set; }
        [JsonProperty("next_start")]
        public long? NextStart { get; set; }
    }

    public static class PipedriveResponsePagination
    {
        /// <summary>
        /// True when the answer says no items follow (or has no pagination); otherwise the start of the next page.
        /// </summary>
        public static bool IsLastPage(AdditionalData additionalData, out long startNext)
        {
            PaginationInfo pagination = additionalData?.Pagination;
            startNext = pagination?.NextStart ?? 0;
            return pagination == null || !pagination.MoreItemsInCollection || !pagination.NextStart.HasValue;
        }
    }

    /// <summary>
    /// A saved filter (GET /filters).
    /// </summary>
    public class PipedriveFilter
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The signed-in user (GET /users/me).
    /// </summary>
    public class User
    {
        public long id { get; set; }
        public string company_domain { get; set; }
    }

    /// <summary>
    /// The deal statuses the deals list takes as "status".
    /// </summary>
    public enum DealStatus
    {
        open,
        won,
        lost,
        deleted,
    }
}
