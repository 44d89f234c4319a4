using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The web tasks of one web space link, each with its sync state, metrics and cross links, as the
    /// web tasks service hands them back (reload, metrics refresh). The task sequences enumerate
    /// webTaskAggregated.
    /// </summary>
    [Serializable]
    public class WebTasksCollection
    {
        // ReSharper disable once InconsistentNaming
        internal WebTaskAggregated[] webTaskAggregated;

        public WebTasksCollection(WebTaskAggregated[] webTaskAggregated)
        {
            this.webTaskAggregated = webTaskAggregated;
        }
    }
}
