/*
 * Webhook contracts: the request body that creates or changes a webhook, the response with
 * endpoint, timestamps, usage, configuration and status, and a paged list of responses.
 * AsRequestDto turns a response back into a request.
 */
using System;
using Morph.WebHook.ApiModels.WebHook;

namespace Morph.WebHook.ApiModels
{
    public class WebHookRequestDto
    {
        public string Name { get; set; }
        public string TaskName { get; set; }
        public WebHookType WebHookType { get; set; }
        public string Secret { get; set; }
        public EndpointAuthDto EndpointAuth { get; set; }
        public string Tags { get; set; }
    }

    public class WebHookResponseDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TaskName { get; set; }
        public WebHookType WebHookType { get; set; }
        public string Secret { get; set; }
        public EndpointAuthDto EndpointAuth { get; set; }
        public string Tags { get; set; }
        public string Region { get; set; }
        
        public string Endpoint { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime? LastPop { get; set; }
        public DateTime? LastPush { get; set; }
        public DateTime LastUpdated { get; set; }
        
        public UsageMetricsDto Usage { get; set; }
        
        public int MessagesNotProcessed { get; set; }
        public int MessagesInProcessing { get; set; }
        public DateTime SecretUpdated { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// Typed as the base class; its Discriminator value names the concrete configuration.
        /// </summary>
        public WebHookConfigDto Configuration { get; set; }
        public WebHookStatusDto Status { get; set; }
        public WebHookFlags Flags { get; set; }

        /// <summary>
        /// Copies Name, TaskName, Tags, WebHookType and the EndpointAuth reference, so later edits
        /// to that object show through both DTOs. Fields that exist only on the response, such as
        /// Id, Region, Endpoint and timestamps, are dropped.
        /// </summary>
        public WebHookRequestDto AsRequestDto()
        {
            return new WebHookRequestDto()
            {
                EndpointAuth = EndpointAuth,
                Name = Name,
                TaskName = TaskName,
                Secret = null, /* We don't want to export Secret in requests and responses */
                Tags = Tags,
                WebHookType = WebHookType
            };
        }
    }

    /// <summary>
    /// A page of webhook responses with its pagination token.
    /// </summary>
    public class WebHooksResponseDto: PaginationResponseDto<WebHookResponseDto>
    {
    }
}
