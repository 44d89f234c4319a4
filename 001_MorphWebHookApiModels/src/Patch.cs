/*
 * Batch JSON Patch contracts. Each update pairs a key with a JsonPatchDocument, and the results
 * come back keyed by strings, each with a success flag, a result or an error.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.JsonPatch;

namespace Morph.WebHook.ApiModels
{
    public class BatchPatchRequest<TItem> where TItem: class
    {
        /// <summary>
        /// Initialised empty, so a request with no updates holds an empty list rather than null.
        /// </summary>
        public List<PatchRequest<TItem>> Updates { get; set; } = new List<PatchRequest<TItem>>();
    }
    
    public class PatchRequest<T> where T : class
    {
        public string Key { get; set; }
        public JsonPatchDocument<T> Item { get; set; }
    }
    
    public class BatchPatchResponse<TWrapper, TItem> where TWrapper: PatchResponse<TItem> 
        where TItem : class
    {
        
        public Dictionary<string, TWrapper> Results { get; set; } = new Dictionary<string, TWrapper>();
    }    
    
    public class PatchResponse<T>
    {
        public string Key { get; set; }
        public bool IsSuccess { get; set; }
        public T Result { get; set; }
        public BaseApiErrorResponse Error { get; set; }
    }
}
