using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The id, name and URL path of an OData endpoint. Stored as an element with EndpointId and
    /// UrlPath children; the name is the file name, passed in from outside.
    /// </summary>
    [Serializable]
    public sealed class ODataEndpointDefinition
    {
        public ODataEndpointDefinition(ODataEndpointId endpointId, string endpointName, string urlPath)
        {
            this.EndpointId = endpointId ?? throw new ArgumentNullException(nameof(endpointId));
            this.EndpointName = endpointName;
            this.UrlPath = urlPath;
        }

        public ODataEndpointId EndpointId { get; }

        public ODataEndpointId endpointId => this.EndpointId;

        public string EndpointName { get; }

        /// <summary>The name as duplicate checks compare it (ApiServerEndpointHelper.NormalizeName).</summary>
        public string EndpointNameNormalized => ApiServerEndpointHelper.NormalizeName(this.EndpointName);

        public string UrlPath { get; }

        internal XElement ToXml(string name) =>
            new XElement(name,
                new XElement("EndpointId", this.EndpointId.AsString()),
                new XElement("UrlPath", this.UrlPath ?? string.Empty));

        internal static ODataEndpointDefinition NewFromXml(XElement element, string endpointName) =>
            new ODataEndpointDefinition(
                ODataEndpointId.FromString(Helper.xstr(element, "EndpointId")),
                endpointName,
                Helper.xstr(element, "UrlPath"));
    }

    /// <summary>
    /// An OData endpoint of an API server module: its configuration and the parse of its URL path.
    /// </summary>
    [Serializable]
    public sealed class ODataServerEndpoint : ServerEndpoint<ODataEndpointId, ODataEndpointDefinition, ODataEndpointConfiguration>
    {
        public ODataServerEndpoint(ODataEndpointConfiguration configuration, CustomRouteParseResult customRouteParseResult)
        {
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.CustomRouteParseResult = customRouteParseResult ?? throw new ArgumentNullException(nameof(customRouteParseResult));
        }

        public override ODataEndpointConfiguration Configuration { get; }

        public CustomRouteParseResult CustomRouteParseResult { get; }

        public override ODataEndpointId EndpointId => this.Configuration.Definition.EndpointId;

        public override ODataEndpointDefinition Definition => this.Configuration.Definition;

        public override bool IsEnabled => this.Configuration.Switch.IsEnabled;
    }

    /// <summary>
    /// The OData endpoints of a module, in the order of their files.
    /// </summary>
    [Serializable]
    public sealed class ODataEndpointsCollection
    {
        public ODataEndpointsCollection(ODataServerEndpoint[] items)
        {
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public static ODataEndpointsCollection Empty { get; } = new ODataEndpointsCollection(Array.Empty<ODataServerEndpoint>());

        public ODataServerEndpoint[] Items { get; }

        public FSharpOption<ODataServerEndpoint> TryGetEndpointOption(ODataEndpointId endpointId)
        {
            var found = this.Items.FirstOrDefault(x => x.EndpointId.Equals(endpointId));
            return found == null ? FSharpOption<ODataServerEndpoint>.None : FSharpOption<ODataServerEndpoint>.Some(found);
        }
    }
}
