/*
 * Request body listing the webhook ids to fetch in one call.
 */
using System.Collections.Generic;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class BatchGetWebHookRequest
    {
        public List<string> Ids { get; set; }
    }
}
