using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// Writes and deletes OData endpoint configuration files.
    /// </summary>
    public class ODataEndpointsConfigurationsWriter : EndpointConfigurationsWriterBase<ODataEndpointDefinition, ODataEndpointConfiguration>, IODataEndpointsConfigurationsWriter,
        IEndpointsConfigurationsWriter<ODataEndpointDefinition, ODataEndpointConfiguration>
    {
        public ODataEndpointsConfigurationsWriter(IComputingAgentResolvingService agentResolvingService)
            : base(agentResolvingService)
        {
        }

        protected override string GetEndpointName(ODataEndpointConfiguration configuration) => configuration.Definition.EndpointName;
        protected override string GetDefinitionEndpointName(ODataEndpointDefinition definition) => definition.EndpointName;
        protected override XDocument SerializeToDocument(ODataEndpointConfiguration configuration) => configuration.ToDocument();

        protected override string GetFilePath(string locationPath, string endpointName) =>
            ODataEndpointFileHelper.GetEndpointFilePath(locationPath, endpointName);

        protected override string GetTmpFilePath(string locationPath, string endpointName) =>
            ODataEndpointFileHelper.GetTmpEndpointFilePath(locationPath, endpointName);

        /// <summary>
        /// Matches the extension the OData configurations reader looks for, so files written here
        /// are picked up when configurations are read back.
        /// </summary>
        protected override string FileExtension => ".odata-endpoint";
    }
}
