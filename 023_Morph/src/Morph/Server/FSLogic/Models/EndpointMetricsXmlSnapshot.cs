using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The request metrics of the API and OData endpoints of a space, each as its XML document, keyed by
    /// the endpoint id text.
    /// </summary>
    [Serializable]
    public sealed class EndpointMetricsXmlSnapshot
    {
        public EndpointMetricsXmlSnapshot(IReadOnlyDictionary<string, XDocument> metrics)
        {
            this.Metrics = metrics;
        }

        public IReadOnlyDictionary<string, XDocument> Metrics { get; }
    }
}
